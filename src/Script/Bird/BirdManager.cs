/*
 * Runs the messenger bird that brings the act's letter: StartBirdRoutine spawns a bird symptom on
 * the patient's head and waits until waitingForUnlock is cleared, then flies the bird in. Spine
 * events from the flight move the letter and beak in front of or behind other sprites, enable the
 * letter's collider and drop a quest scrap. Opening the letter records the newspaper number the
 * almanac uses, and closing it flies the bird away and cures the bird symptom, so LetterClosed
 * needs a prior StartBirdRoutine.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using Spine;
using Spine.Unity;
using TMPro;
using UnityEngine;

public class BirdManager : MonoBehaviour
{
    [HideInInspector]
    public SkeletonAnimation skelAnim;
    [HideInInspector]
    public Renderer letterRend, beakRend;
    [HideInInspector]
    public OverlayButton button;
    [HideInInspector]
    public Collider2D coll;
    /// <summary>
    /// Public so other code can release the waiting routine by setting it false.
    /// </summary>
    [HideInInspector]
    public bool waitingForUnlock;
    SymptomManager symptomManager;
    GameObject birdSymptom;
    [HideInInspector]
    public static BirdManager instance;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        skelAnim.state.Event += AnimationEventListener;
        symptomManager = SymptomManager.instance;
    }

    public void StartBird(string buttonID, BlockManager.Block block)
    {
        StartCoroutine(StartBirdRoutine(buttonID, block));
    }

    public void StartBirdRecipeCough()
    {
        MasterAudio.PlaySound("bird-fly-drunk", 1);
        skelAnim.state.SetAnimation(0, "fly-by", false);
    }

    public IEnumerator StartBirdRoutine(string buttonID, BlockManager.Block block)
    {        
        waitingForUnlock = true;
        button.buttonID = buttonID;
        birdSymptom = symptomManager.SpawnSymptom("special/bird-symptom", GameObject.Find("slot-head-1"), "0/0", Vector2.zero, 0, "visible", false, false, block, string.Empty);
        // Polls once per frame; nothing in this class clears the flag.
        while (waitingForUnlock)
        {            
            yield return new WaitForEndOfFrame();
        }

        letterRend.sortingOrder = -27;
        MasterAudio.PlaySound("bird-fly", 1);

        // Act 4 uses helm variants of the enter and exit animations.
        if (PatientManager.instance.currentAct == 4)
        {
            skelAnim.state.SetAnimation(0, "enter-helm", false);
        }
        else
        {
            skelAnim.state.SetAnimation(0, "enter", false);
        }
    }

    private void AnimationEventListener(Spine.TrackEntry trackEntry, Spine.Event e)
    {
        // Sorting orders 10 and 11 draw letter and beak in front, and only now does the letter
        // become clickable.
        if (e.ToString() == "switchtofront")
        {
            letterRend.sortingOrder = 10;
            beakRend.sortingOrder = 11;
            skelAnim.state.AddAnimation(0, "idle", true, 0f);
            coll.enabled = true;
        }

        if (e.ToString() == "switchtoback")
        {
            beakRend.sortingOrder = -26;
        }

        if (e.ToString() == "dropscrap")
        {
            MasterAudio.PlaySound("bird-cough", 1);
            ObjectSpawner.instance.SpawnObjectBird("scrap-quest");
        }
    }

    public void LetterOpened()
    {
        MasterAudio.PlaySound("bird-paper", 1);        
        skelAnim.state.SetAnimation(100, "letter-open", false);
        coll.enabled = false;

        // The newspaper number equals the act, except late in act 5, above position 25, where it
        // is 6; it is saved only when higher than the stored one, which sets how many strips the
        // almanac shows.
        int newspaper = PatientManager.instance.currentAct;

        if (PatientManager.instance.currentAct == 5 && PatientManager.instance.currentPosition > 25)
        {
            newspaper = 6;
        }

        if (SavegameSystem.instance.highestNewspaperRead < newspaper)
        {
            SavegameSystem.instance.highestNewspaperRead = newspaper;
            SavegameSystem.instance.SaveScrapsSavegame();
        }
    }

    public void LetterClosed()
    {        
        skelAnim.state.SetAnimation(100, "letter-close", false);
        if (PatientManager.instance.currentAct == 4)
        {
            skelAnim.state.SetAnimation(0, "exit-helm", false);
        }
        else
        {
            skelAnim.state.SetAnimation(0, "exit", false);
        }

        if(PatientManager.instance.currentAct == 1)
        {
            WindowManager.instance.largeCenteredText.GetComponent<TextMeshProUGUI>().text = "Act 1<br>The Honest People";
            WindowManager.instance.largeCenteredText.FadeInOut(0.48f, 0.45f, 1.6f);
        }
        MasterAudio.PlaySound("bird-fly-back", 1);
        // Sends cured to the symptom spawned in StartBirdRoutine.
        birdSymptom.GetComponent<PlayMakerFSM>().SendEvent("cured");
    }
}
