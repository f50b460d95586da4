/*
 * Drives the main menu, the in-game pause menu and the options screen, and keeps player
 * preferences written to disk. On start it copies a cloud session save over the local save path
 * when cloud saving is on. It then shows either the play or the start button depending on whether
 * that local file exists, and restores resolution and volume from saved prefs or from the current
 * screen. Volume changes arm a short real-time countdown in Update that calls
 * SavegameSystem.SavePlayerPrefs once it runs out, so several quick slider moves produce a single
 * save. Screen changes are read back a few frames later through DelayedSyncAndSave, and both
 * AspectUtility setups are rerun after resolution changes.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using TMPro;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
#pragma warning disable 618

public class MenuSystem : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it points to the most recently awoken MenuSystem.
    /// </summary>
    [HideInInspector] public static MenuSystem instance;
    
    /// <summary>
    /// Set by StartNewGamePre; ResetSessionSavegame copies it into PatientManager.currentAct, and
    /// StartNewGame uses it to set wasStartedFromAct1.
    /// </summary>
    [HideInInspector] public int selectedAct = 1;
    public GameObject startGameButton;
    public GameObject playGameButton;
    /// <summary>
    /// Indexed from zero in PlayGameButton: button i is shown when the leading digit of
    /// highestSavegameValue is greater than i.
    /// </summary>
    public List<GameObject> startFromButtons;
    public GameObject ingameMenu;
    public SpriteFader menuBGDefaultFader;
    public TrailRenderer scalpelTrailRenderer;
    public GameObject lupe;
    private bool gameIsPaused;

    public bool GameIsPaused
    {
        get { return gameIsPaused; }
    }

    /// <summary>
    /// Seconds left until prefs are written, where zero means no save is pending; SetAudioVolume
    /// sets it to 0.6 and Update counts it down.
    /// </summary>
    private float prefTimer = 0;
    
    //VolumePrefs
    public float masterVolume = 0.8f;
    /// <summary>
    /// Real time of the last countdown step, taken from realtimeSinceStartup so the countdown keeps
    /// running while timeScale is 0 during pause.
    /// </summary>
    private float lastInterval;
    private float delta;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        //Cloud Servers SessionSavegame comparison
        if (SavegameSystem.instance.CloudSavingEnabled())
        {
            // The cloud copy overwrites the local session file, so the File.Exists check below
            // reflects the cloud state whenever cloud saving is on.
            if (SteamRemoteStorage.FileExists("wd-session-savegame.wds"))
            {
                // Buffer sized to the remote file; FileRead fills it and ByteArrayToFile writes it
                // to the local session path.
                byte[] data = new byte[SteamRemoteStorage.GetFileSize("wd-session-savegame.wds")];
            
                SteamRemoteStorage.FileRead("wd-session-savegame.wds", data, SteamRemoteStorage.GetFileSize("wd-session-savegame.wds"));

                SavegameSystem.instance.ByteArrayToFile(Application.persistentDataPath + "-session-savegame.wds", data);
            }
        }
        //Cloud Servers SessionSavegame comparison
        
        if (File.Exists(Application.persistentDataPath + "-session-savegame.wds"))
        {
            // A session save exists, so continuing is offered instead of starting.
            playGameButton.SetActive(true);
            startGameButton.SetActive(false);
        }
        else
        {
            playGameButton.SetActive(false);
            startGameButton.SetActive(true);
        }

        SavegameSystem.instance.LoadScrapsSavegame();
        
        // On a true result the chosen resolution fields and masterVolume are applied; on false the
        // screen is forced fullscreen, volume defaults to 0.8 and DelayedSyncAndSave stores those
        // values. Either SetAudioVolume call also arms the 0.6 s prefs save.
        if (SavegameSystem.instance.LoadPlayerPrefs())
        {
            Screen.SetResolution(chosenResWidth, chosenResHeight, chosenFullscreen);
            SetAudioVolume(masterVolume);
            
            // Applies the same masterVolume a second time, after one frame end and 0.1 s.
            StartCoroutine(SetAudioVolumeDelayed());
        }
        else
        {
            if (Screen.fullScreen)
            {
                // Already fullscreen keeps the window size; otherwise the monitor's current
                // resolution is used, so this branch always ends in fullscreen.
                Screen.SetResolution(Screen.width, Screen.height, true);
            }
            else
            {
                Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
            }
            
            SetAudioVolume(0.8f);
            StartCoroutine(DelayedSyncAndSave());
        }

        // Aspect setup runs two frames later on both branches.
        StartCoroutine(AURoutine());
    }

    private IEnumerator SetAudioVolumeDelayed()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.1f);
        SetAudioVolume(masterVolume);
    }

    // Update is called once per frame
	void Update ()
    {
        // TogglePause itself ignores the key outside the "game" state or while returning to the
        // menu.
        if (Input.GetKeyDown("escape"))
        {
            TogglePause();
        }

        //PlayerPrefs Saving Timer
        if (prefTimer > 0f)
        {
            // Unscaled elapsed time; for example, a timer of 0.6 with frames 0.016 s apart reaches
            // zero after about 38 frames and saves once.
            float realTime = Time.realtimeSinceStartup;
            delta = realTime - lastInterval;
            lastInterval = realTime;
            prefTimer -= delta;
            if (prefTimer <= 0f)
            {
                prefTimer = 0f;
                SavegameSystem.instance.SavePlayerPrefs();
            }
        }
        //End PlayerPrefs Saving Timer
    }

    //MAIN MENU BUTTON: Exit Game
    public void ButtonExitGame()
    {
        Application.Quit();
    }   
    //END Exit Game

    //MAIN MENU BUTTON: Continue Game
    public void ContinueGame()
    {
        // Cheat values set through CheatAct or CheatPos override the loaded act and position
        // before the start sequence runs.
        SavegameSystem.instance.LoadSessionSavegame();
        if (cheatsActive)
        {
            PatientManager.instance.currentAct = cheatsAct;
            PatientManager.instance.currentPosition = cheatsPos;
        }
        trainSequence.GameStartSequence();
    }
    //MAIN MENU BUTTON: END Continue Game

    //MAIN MENU BUTTON: New Game
    public void PlayGameButton()
    {
        NameContinueButton(continueButton);
        NameStartButton(startButton);
        // Only the first character of the number is parsed; for example, 34 becomes "3", which
        // enables startFromButtons 0 to 2.
        string highestSavegameValue = SavegameSystem.instance.highestSavegameValue.ToString();

        // Hiding every button first means none stays visible from an earlier call with a higher
        // value.
        foreach (GameObject button in startFromButtons)
        {
            button.SetActive(false);
        }

        for (int i = 0; i < Int32.Parse(highestSavegameValue.Substring(0, 1)); i++)
        {
            startFromButtons[i].SetActive(true);
        }
    }

    public GameObject continueButton;
    public GameObject startButton;
    public TrainSequence trainSequence;

    /// <summary>
    /// Writes the act and part from GetSessionSaveDetails into the label; any result that is not
    /// exactly two entries shows a corrupted save. Without a session file the label is left as it
    /// is.
    /// </summary>
    private void NameContinueButton(GameObject button)
    {
        List<string> loadedValues = new List<string>();

        if (File.Exists(Application.persistentDataPath + "-session-savegame.wds"))
        {
            loadedValues = SavegameSystem.instance.GetSessionSaveDetails();

            if (loadedValues.Count == 2)
            {
                button.GetComponent<TextMeshProUGUI>().text = "<font=\"Forje-Bold SDF\">Continue from</font><br> Act " + loadedValues[0] +", Part " + loadedValues[1];
            }
            else
            {
                button.GetComponent<TextMeshProUGUI>().text = "Save corrupted!";
            }
        }
    }

    /// <summary>
    /// Same check as NameContinueButton, but the label only reads "Start from".
    /// </summary>
    private void NameStartButton(GameObject button)
    {
        List<string> loadedValues = new List<string>();

        if (File.Exists(Application.persistentDataPath + "-session-savegame.wds"))
        {
            loadedValues = SavegameSystem.instance.GetSessionSaveDetails();

            if (loadedValues.Count == 2)
            {
                button.GetComponent<TextMeshProUGUI>().text = "<font=\"Forje-Bold SDF\">Start from</font>";
            }
            else
            {
                button.GetComponent<TextMeshProUGUI>().text = "Save corrupted!";
            }
        }
    }

    /// <summary>
    /// Only stores the act; StartNewGame does the rest.
    /// </summary>
    public void StartNewGamePre(int id)
    {
        selectedAct = id;
    } 

    public void StartNewGame()
    {
        // Act and position are reset first so that active cheat values override them; cheating
        // also turns achievements off.
        ResetSessionSavegame();
        if (cheatsActive)
        {
            PatientManager.instance.currentAct = cheatsAct;
            PatientManager.instance.currentPosition = cheatsPos;
            SteamAchievements.instance.achievementsEnabled = false;
        }

        if (selectedAct != 1)
        {
            SavegameSystem.instance.wasStartedFromAct1 = false;
        }
        else
        {
            SavegameSystem.instance.wasStartedFromAct1 = true;
        }
        
        // The ash count is reset before the same start sequence that ContinueGame uses.
        OvenManager.instance.ResetAsh(0);
        trainSequence.GameStartSequence();
    }

    private void ResetSessionSavegame()
    {
        PatientManager.instance.currentAct = selectedAct;
        PatientManager.instance.currentPosition = 1;
    }

    //MAIN MENU BUTTON: END New Game
    
    //INGAME MENU BUTTON: BACK TO MENU
    public void BackToMainMenu()
    {
        // The flag prevents a second routine from starting; it is never cleared here, and it also
        // blocks TogglePause.
        if (!backToMainMenu)
        {
            StartCoroutine(BackToMainMenuRoutine());
        }
        backToMainMenu = true;
    }

    IEnumerator BackToMainMenuRoutine()
    {
        // Pause state is undone and timeScale is set back to 1, which the WaitForSeconds below
        // needs: at timeScale 0 the 0.5 s wait would never elapse.
        PatientManager.instance.blackOverlay.FadeIn(3.5f, 0f);
        WunderTool.instance.wundertoolSkel.gameObject.GetComponent<Renderer>().enabled = false;
        gameIsPaused = false;
        ingameMenu.SetActive(false);
        lupe.SetActive(true);
        Time.timeScale = 1f;
        yield return new WaitForSeconds(0.5f);
        // Reloading the active scene returns the game to its main-menu state.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    private bool backToMainMenu = false;
    //INGAME MENU BUTTON: END BACK TO MENU

    public Canvas menuSystemCanvas;
    private string prevTool;

    //PAUSE MENU
    public void TogglePause()
    {
        if (PatientManager.instance.gameState == "game" && !backToMainMenu)
        {
            if (!gameIsPaused)
            {
                // Pausing draws the menu canvas in front, mutes audio, switches to the hand tool
                // and blocks clicks; the previous tool name is kept in prevTool so unpausing can
                // restore it.
                menuSystemCanvas.sortingOrder = 50;
                volumeSliderIngame.value = masterVolume;
                MasterAudio.MuteEverything();
                menuBGDefaultFader.FadeIn(2.5f, 0f);
                ingameMenu.SetActive(true);
                prevTool = WunderTool.instance.currentTool;
                lupe.SetActive(false);
                WunderTool.instance.WundertoolSwitch("hand", 0f);
                scalpelTrailRenderer.enabled = false;
                WunderTool.instance.allowClicking = false;
                // Freezes scaled-time gameplay, while the real-time prefs countdown in Update
                // keeps working.
                Time.timeScale = 0f;
                gameIsPaused = true;
            }
            else
            {
                // Unpausing restores timeScale first and stops WunderTool coroutines before
                // switching back to prevTool.
                Time.timeScale = 1f;
                WunderTool.instance.StopAllCoroutines();
                menuSystemCanvas.sortingOrder = -600;
                MasterAudio.UnmuteEverything();
                menuBGDefaultFader.FadeOut(2.5f, 0f);
                ingameMenu.SetActive(false);
                lupe.SetActive(true);
                WunderTool.instance.WundertoolSwitch(prevTool, 0f);

                // The magnifier camera is re-enabled by hand only when the previous tool was
                // "lupe".
                if (prevTool == "lupe")
                {
                    WunderTool.instance.lupeCamera.enabled = true;
                }

                scalpelTrailRenderer.enabled = true;
                WunderTool.instance.allowClicking = true;
                gameIsPaused = false;
            }
        }
    }
    //END PAUSE MENU
    
    //Options Menu
    public float getMasterVolume()
    {
        return this.masterVolume;
    }

    /// <summary>
    /// Music gets 75% of the master value, so 0.8 gives a mixer volume of 0.8 and a music volume of
    /// 0.6. Each call restarts the 0.6 s save countdown from the current real time.
    /// </summary>
    public void SetAudioVolume(float volume)
    {
        PersistentAudioSettings.MixerVolume = volume * 1f;
        PersistentAudioSettings.MusicVolume = volume * 0.75f;
        masterVolume = volume;

        prefTimer = 0.6f;
        lastInterval = Time.realtimeSinceStartup;
    }

    public TMP_Dropdown resDropdown;
    public Toggle fullscreenToggle;
    
    /// <summary>
    /// Dropdown index of the current screen size, plus the width, height and fullscreen flag that
    /// SyncPlayerPrefData fills for saving.
    /// </summary>
    public int chosenResValue;
    public int chosenResWidth;
    public int chosenResHeight;
    public bool chosenFullscreen;

    /// <summary>
    /// Builds one dropdown entry per distinct "width x height px" string, so resolutions that
    /// differ only in refresh rate collapse into a single entry. The entry matching Screen.width
    /// and Screen.height becomes the selection; if none matches, the previous chosenResValue stays.
    /// </summary>
    private void PopulateResolutionMenu()
    {
        Resolution[] resolutions = Screen.resolutions;
        List<string> resList = new List<string>();
        
        // Find currect res:
        for (int i = 0; i < resolutions.Length; i++)
        {
            string resolutionString = resolutions[i].width + " x " + resolutions[i].height + " px";
            float currentAspectRatio = (float) resolutions[i].width / resolutions[i].height;
            float ratioThreshold = .01f;

            if (!resList.Contains(resolutionString))
            {
                if (Mathf.Abs(currentAspectRatio - 16f / 9f) < ratioThreshold ||
                    Mathf.Abs(currentAspectRatio - 16f / 10f) < ratioThreshold)
                {
                    resList.Add(resolutionString);
                }
                else
                {
                    resList.Add(resolutionString);
                }
            }

            if (Screen.width == resolutions[i].width && Screen.height == resolutions[i].height)
            {
                // IndexOf returns the first entry with this text even when this resolution was a
                // duplicate.
                chosenResValue = resList.IndexOf(resolutionString);
            }
        }
        
        resDropdown.ClearOptions();
        resDropdown.AddOptions(resList);

        resDropdown.value = chosenResValue;
    }

    /// <summary>
    /// Applies the toggle, rebuilds the resolution list and saves the resulting screen state a few
    /// frames later.
    /// </summary>
    public void ToggleFullscreen()
    {
        if (fullscreenToggle.isOn)
        {
            Screen.fullScreen = true;
            chosenFullscreen = true;
        }
        else
        {
            Screen.fullScreen = false;
            chosenFullscreen = false;
        }
        PopulateResolutionMenu();
        StartCoroutine(DelayedSyncAndSave());
    }

    /// <summary>
    /// Screen values are read and saved only after three frame ends and 0.05 s.
    /// </summary>
    IEnumerator DelayedSyncAndSave()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.05f);
        SyncPlayerPrefData();
        SavegameSystem.instance.SavePlayerPrefs();
    }

    void SyncPlayerPrefData()
    {
        // Fullscreen records the monitor's current resolution, while windowed mode records the
        // window size.
        if (Screen.fullScreen)
        {
            chosenResWidth = Screen.currentResolution.width;
            chosenResHeight = Screen.currentResolution.height;
            chosenFullscreen = true;
        }
        else
        {
            chosenFullscreen = false;
            chosenResWidth = Screen.width;
            chosenResHeight = Screen.height;
        }
    }

    /// <summary>
    /// Parses the caption: "1920 x 1080 px" loses its spaces and "px" to become "1920x1080", then
    /// splits on x into 1920 and 1080, keeping the current fullscreen mode.
    /// </summary>
    public void ChangeResolution()
    {
        string selectedResolution = resDropdown.captionText.text;
        selectedResolution = selectedResolution.Replace(" ", string.Empty);
        selectedResolution = selectedResolution.Replace("px", string.Empty);
        List<string> resolutionParts = selectedResolution.Split('x').ToList();

        Screen.SetResolution(Int32.Parse(resolutionParts[0]), Int32.Parse(resolutionParts[1]), Screen.fullScreen);
        StartCoroutine(AURoutine());
        
        StartCoroutine(DelayedSyncAndSave());
    }

    /// <summary>
    /// Reruns the aspect setup on both utilities two frames after it is started.
    /// </summary>
    IEnumerator AURoutine()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        mainAU.SetupAspectRatio();
        trailAU.SetupAspectRatio();
    }

    public AspectUtility mainAU;
    public AspectUtility trailAU;
    public Slider volumeSliderMainMenu;
    public Slider volumeSliderIngame;

    /// <summary>
    /// Syncs the toggle and the main menu slider with the current state before rebuilding the
    /// resolution list.
    /// </summary>
    public void LoadOptionsMenu()
    {
        if (Screen.fullScreen)
        {
            fullscreenToggle.isOn = true;
        }
        else
        {
            fullscreenToggle.isOn = false;
        }

        volumeSliderMainMenu.value = masterVolume;

        PopulateResolutionMenu();
    }
    //End Options Menu

    //Cheats
    public void CheatAct(string act)
    {
        // Applies the act at once and keeps it in cheatsAct, so ContinueGame and StartNewGame
        // reapply it after they set the act themselves.
        PatientManager.instance.currentAct = Int32.Parse(act);
        cheatsAct = Int32.Parse(act);
        cheatsActive = true;
    }

    public void CheatPos(string pos)
    {
        PatientManager.instance.currentPosition = Int32.Parse(pos);
        cheatsPos = Int32.Parse(pos);
        cheatsActive = true;
    }

    private bool cheatsActive = false;
    private int cheatsAct;
    private int cheatsPos;
    //End Cheats
    
    //Sound Effects
    public void ButtonSound()
    {
        MasterAudio.PlaySound("main-menu-click");
    }
    //End Sound Effects

    //Social Potions
    public void SocialPotion(string potion)
    {
        // Opens the matching page in the default browser; unknown names do nothing.
        switch (potion)
        {
            case "facebook":
                Application.OpenURL("https://www.facebook.com/examplestudio/");
                break;
            case "twitter":
                Application.OpenURL("https://twitter.com/examplestudio");
                break;
            case "rallemex":
                Application.OpenURL("http://www.examplestudio.example/");
                break;
        }
    }
    //End Social Potions
}
