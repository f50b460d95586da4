/*
 * Gives each scrap a paper style and a symbol style, each drawn from a shared shuffled pool of 1
 * to 5, and keeps a static count of live scraps. Since both pools are drawn once per Start and
 * refilled together, five scraps in a row get different papers and different symbols. Scraps that
 * are not ash record the act and position current when they start.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScrapScript : MonoBehaviour {

    #region "Static variables"
    [HideInInspector]
    public static int scrapsSpawned = 0;
    [HideInInspector]
    public static List <int> paperStyles = new List<int>();
    [HideInInspector]
    public static List<int> symbolStyles = new List<int>();
    [HideInInspector]
    public static bool stylesAreShuffled = false;
    #endregion

    #region "Variables"
    public string typeOfScrap;
    [HideInInspector]
    public int act;
    [HideInInspector]
    public int pos;
    private Spine.Unity.SkeletonAnimation skel;
    #endregion

    #region "Skin methods"
    void ShuffleStyles()
	{
		// Refills both pools together, so emptying one also throws away whatever is left in the
		// other.
		stylesAreShuffled = true;
		paperStyles.Clear();
		symbolStyles.Clear();
		paperStyles = new List<int>  { 1, 2, 3, 4, 5 };
		symbolStyles = new List<int>  { 1, 2, 3, 4, 5 };
		paperStyles.Shuffle();
		symbolStyles.Shuffle();
       
	}

	int GetNewPaper()
	{
		
		// Takes the next style and removes it. After five draws the pool is empty, so the sixth
		// draw reshuffles.
		if(stylesAreShuffled == false || paperStyles.Count < 1)
		{
            ShuffleStyles();            
        }

        int i = paperStyles[0];
        paperStyles.RemoveAt(0);
        return i;
	}

	int GetNewSymbol()
	{  
        if(stylesAreShuffled == false || symbolStyles.Count < 1)
		{
            ShuffleStyles();
        }
        
		int i = symbolStyles[0];
        symbolStyles.RemoveAt(0);
        return i;
	}
    #endregion
    

	#region "Start"
	private void Awake () {
       // Counted up in Awake and down in OnDestroy, so the value equals the number of scraps that
       // currently exist.
       scrapsSpawned += 1;
	}

	private void Start () {
        skel = GetComponent<Spine.Unity.SkeletonAnimation>();
		skel.state.SetAnimation (10, "symbol-" + GetNewSymbol(), false);
		skel.state.SetAnimation (11, "paper-" + GetNewPaper(), false);
        // Ash scraps get tint and visibility animations on tracks 12 and 13 and record no act or
        // position.
        if(typeOfScrap == "ash") {
            skel.state.SetAnimation (12, "tint-ash", false);
		    skel.state.SetAnimation (13, "make-visible-ash", false);
        }
        else {
            act = PatientManager.instance.currentAct;
            pos = PatientManager.instance.currentPosition;
        }
	}
    #endregion

    #region "On destroy"
    private void OnDestroy() {
        scrapsSpawned -= 1;
    }
    #endregion
}
