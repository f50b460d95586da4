/*
 * Counts clicks on a Spine-animated symptom through a list of stages. Each click plays the click
 * animation and sound. When the count reaches the current stage's target, the count resets and the
 * next stage's optional sound and animation play. After the last stage, "cured" is sent to the
 * PlayMaker FSM. Targets are rolled once in Start from each stage's "min/max" text, so the stage
 * list must be filled before Start.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using Spine.Unity;

public class ClickSpam : MonoBehaviour {

	public SkeletonAnimation skel;
	public PlayMakerFSM objectManager;
	public List<ClickSpamStage> stages = new List<ClickSpamStage>();
	public string clickAnimation;
	public string clickSound;

	int currentClicks;
	ClickSpamStage currentStage;
	bool symptomIsCured;

	void Start () {
		LoadStages();
	}

	public void Click () {
		if (!symptomIsCured) {
			currentClicks++;
			skel.state.SetAnimation(1,clickAnimation,false);
			MasterAudio.PlaySound(clickSound);
			if (currentClicks == currentStage.clicksToNextStageInt) {
				NextStage();
			}
		}
	}

	void NextStage () {
		currentClicks = 0;
		// Stage IDs are expected to run from 1 to Count, so the stage whose ID equals the list
		// size is the last one.
		if (currentStage.stageID == stages.Count) {
			objectManager.SendEvent("cured");
			symptomIsCured = true;
		} else {
			currentStage = stages.Find(s => s.stageID == currentStage.stageID+1);
			if (currentStage.soundToPlay != string.Empty) {
				MasterAudio.PlaySound(currentStage.soundToPlay);
			}
			if (currentStage.animationToPlay != string.Empty) {
				skel.state.SetAnimation(5,currentStage.animationToPlay,false);
			}
		}
	}

	void LoadStages () {
		// converts string to random int between an interval e.g. "8/9" ==> random(8,9)
		foreach (ClickSpamStage stage in stages) {
			if (stage.clicksToNextStage != string.Empty) {
				List<string> results = stage.clicksToNextStage.Split('/').ToList();
				// The int overload of Random.Range excludes its max, hence the +1: "4/5" gives 4
				// or 5.
				stage.clicksToNextStageInt = Random.Range(int.Parse(results[0]),int.Parse(results[1])+1);
			}
		}
		currentStage = stages[0];
	}

	[System.Serializable]
	public class ClickSpamStage {
		public int stageID = 1;
		public string animationToPlay = string.Empty;
		public string soundToPlay = string.Empty;
		public string clicksToNextStage = "4/5";

		[HideInInspector]
		public int clicksToNextStageInt;
	}
}
