/*
 * Controls the window Spine skeleton that shows each act's view. InitWindow picks the loop
 * animations from windowInits by act and position range. TryEndTransition and CometTransition
 * start TransitionEndRoutine, which plays a transition on track 3, waits for the animation's
 * "transition" event, then loops the target window and may start PatientManager's act change.
 * Update eases the skeleton's time scale toward a target set by ChangeAnimTimeScale. The
 * "darken-room" event shakes the camera and releases QuackBGScript's boss sequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Spine;
using Spine.Unity;
using System;
using AdvancedInspector;

public class WindowManager: MonoBehaviour {

	#region "Variables"
	[HideInInspector]
	public SkeletonAnimation windowSkel;
	[HideInInspector]
	public Renderer windowRend;
	[HideInInspector]
	public static WindowManager instance;
	public SpriteFader largeCenteredText;
	[Serializable]
	public class WindowTransition {
		public int act;
		public int position;
		public bool changeActAfterEndTransition;
		public float drapeTimer;
		public string transitionTitle;
		public float transitionDelay;
		public string endTransitionAnim = string.Empty;
		public string endWindowTarget = string.Empty;
	}
	public List<WindowTransition> windowTransitions = new List<WindowTransition>();

	[Serializable]
	public class WindowInit {
		public int act;
		public string initAnim;
		public string initAnimSecondary;
		public string setupAnim;
		[Inspect]
		[RangeValue(1, 25)]
		public AdvancedInspector.RangeInt positionRange = new AdvancedInspector.RangeInt();
	}
	public List<WindowInit> windowInits = new List<WindowInit>();
	/// <summary>
	/// Rate, in time-scale units per second, at which Update eases the time scale. Each
	/// ChangeAnimTimeScale call replaces it.
	/// </summary>
	float speedMultiplier  = 0.8f;

	/// <summary>
	/// A single flag shared by every running TransitionEndRoutine, so one "transition" event
	/// releases all of them.
	/// </summary>
	bool waitingForTransition;
	bool changeTimeScale;
	public List<string>actTransitionTitles = new List<string>();

	#endregion

	#region "Awake"
	private void Awake() {
        instance = this;
    }	
	#endregion

	#region "Start"
	void Start () {
		windowSkel.state.Event += AnimationEventListener;
	}
	#endregion

	#region "Update"
	float targetTimeScale = 1;
	void Update () {
		// For example, ChangeAnimTimeScale(1.4f, 0.45f) starting from 1 reaches 1.4 after about
		// 0.9 s, and the clamp then ends the ease.
		if(changeTimeScale == true) {
			if(targetTimeScale > windowSkel.state.TimeScale) {
				windowSkel.state.TimeScale += Time.deltaTime * speedMultiplier;
				if(windowSkel.state.TimeScale >= targetTimeScale) {
					windowSkel.state.TimeScale = targetTimeScale;
					changeTimeScale = false;
				}
			}
			else if(targetTimeScale < windowSkel.state.TimeScale) {
				windowSkel.state.TimeScale -= Time.deltaTime * speedMultiplier;
				if(windowSkel.state.TimeScale <= targetTimeScale) {
					windowSkel.state.TimeScale = targetTimeScale;
					changeTimeScale = false;
				}
			}
		}
	}
	#endregion

	#region "Other functions"
	public void InitWindow (int act, int position) {
		
		// The position must lie within positionRange, inclusive, and the first matching entry
		// wins. For example, act 2 at position 7 matches an act-2 entry whose range is 5 to 10.
		WindowInit w = windowInits.Find(t => t.act == act && position <= t.positionRange.max && position >= t.positionRange.min);
		
		windowSkel.state.SetAnimation(0, w.initAnim, true);
		// Empty secondary or setup names leave tracks 1 and 2 untouched.
		if(w.initAnimSecondary != String.Empty) {
			windowSkel.state.SetAnimation(1, w.initAnimSecondary, true);
		}
		if(w.setupAnim != string.Empty) {
			windowSkel.state.SetAnimation(2, w.setupAnim, false);
		} 

		
		// In act 5, positions 22 to 25 get the boss look through the fast path, without the comet
		// transition.
		if(PatientManager.instance.currentAct == 5 && PatientManager.instance.currentPosition > 21 && PatientManager.instance.currentPosition < 26) {
			QuackBGScript.instance.StartQuackBGFast();
		}

		// Find must return a trigger with this ID; when that trigger is set, the oven shows its
		// vial state.
		if(SavegameSystem.instance.persistentTriggers.Find(t => t.triggerID == "almanach-acquired").triggerBool == true) {
            OvenManager.instance.ovenSkel.state.SetAnimation(0, "init-vial", false);
        }

	}

	/// <summary>
	/// Returns true only when this exact act and position has a transition with an end animation,
	/// in which case its routine has been started.
	/// </summary>
	public bool TryEndTransition(int act, int position) {
		bool result = false;
		
		WindowTransition w = windowTransitions.Find(t => t.act == act && t.position == position && t.endTransitionAnim != string.Empty);
		if(w != null) {
			StartCoroutine(TransitionEndRoutine(w));
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Builds a one-off transition that plays the comet animation and then loops the citadel view,
	/// with no title, no delay and no act change.
	/// </summary>
	public void CometTransition() {
        WindowTransition w = new WindowTransition();
        w.endTransitionAnim = "act-5-comets";
        w.endWindowTarget = "act-5-citadel-loop";
        w.drapeTimer = 0;
        w.transitionTitle = string.Empty;
        w.transitionDelay = 0;
        w.changeActAfterEndTransition = false;
        StartCoroutine(TransitionEndRoutine(w));        
    }

	#endregion

	#region "Animation end sequence"
	IEnumerator TransitionEndRoutine(WindowTransition transition) {
		
		if(transition.changeActAfterEndTransition == true) {
			AlmanachManager.instance.DeactivateAlmanach();
			// Act 5 sets no ACT_n_FINISHED achievement here. For example, leaving act 2 sets
			// "ACT_2_FINISHED".
			if(PatientManager.instance.currentAct != 5) {
				SteamAchievements.instance.SetAchievement("ACT_" + PatientManager.instance.currentAct + "_FINISHED");
			}
			
		}

		windowSkel.state.SetAnimation(3, transition.endTransitionAnim, false);
		OverlayManager.instance.StopOverlay ();
		// The act-4 ending speeds the window animation up to 1.4 and switches the ambient clip,
		// re-applying the menu volume after the fade.
		if (transition.endTransitionAnim == "act-4-end") {
			ChangeAnimTimeScale (1.4f, 0.45f);
			DarkTonic.MasterAudio.MasterAudio.TriggerPlaylistClip ("miniambient-act-4-panacea");
            DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(0.6f, 0.6f);
            MenuSystem.instance.SetAudioVolume(MenuSystem.instance.masterVolume);
        }

        if (transition.endTransitionAnim == "transition-a2a3") {
            DarkTonic.MasterAudio.MasterAudio.TriggerPlaylistClip("miniambient-act-3-loop");
            DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(0.6f, 0.6f);
            MenuSystem.instance.SetAudioVolume(MenuSystem.instance.masterVolume);
        }
		
		if (transition.transitionTitle != string.Empty) {

			largeCenteredText.gameObject.GetComponent<TextMeshProUGUI> ().text = transition.transitionTitle;
			largeCenteredText.FadeInOut (0.25f, transition.transitionDelay, 4);
		}
        
		// Waits until AnimationEventListener sees the "transition" event from the window
		// animation.
		waitingForTransition = true;
		while(waitingForTransition) {
			yield return new WaitForEndOfFrame();
		}

		if(transition.endTransitionAnim == "act-4-end") {
            DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(1f, 0.6f);
            MenuSystem.instance.SetAudioVolume(MenuSystem.instance.masterVolume);
			ChangeAnimTimeScale (0.6f, 0.45f);


		}
		
		// Track 1 held the secondary loop from InitWindow. Clearing it stops that layer from
		// staying over the new target loop on track 0.
		windowSkel.state.ClearTrack(1);
		windowSkel.state.SetAnimation(0, transition.endWindowTarget, true);
		

		if(transition.changeActAfterEndTransition == true) {
			// Waits drapeTimer seconds before the act change starts. The coroutine runs on
			// PatientManager, so it keeps running even if this object stops.
			yield return new WaitForSeconds(transition.drapeTimer);
			PatientManager.instance.StartCoroutine(PatientManager.instance.ChangeAct());
		}

		// Cleared last, after any act change has started, and for every transition including the
		// comet one.
		PatientManager.instance.waitingForEndTransition = false;

	}

	void AnimationEventListener (TrackEntry trackEntry, Spine.Event e) {
		if(e.ToString() == "transition") {
			waitingForTransition = false;
			if(PatientManager.instance.currentAct == 5) {
				// In act 5 the time scale then eases up to 3 at 0.5 per second, which takes four
				// seconds starting from 1.
				ChangeAnimTimeScale(3, 0.5f);
			}
		}

		if(e.ToString() == "darken-room") {
            ShakerManager.instance.Shake(2, 5, 1, 2);
			QuackBGScript.instance.waitForDarken = false;
		}


		
	}


	/// <summary>
	/// Takes effect on the next Update, and a later call overrides any ease still in progress.
	/// </summary>
	public void ChangeAnimTimeScale (float target, float multiplier) {
		changeTimeScale = true;
		targetTimeScale = target;
		speedMultiplier = multiplier;
	}

	bool updateShader;
	void LateUpdate() {
		if(updateShader == true) {
			updateShader = false;
		}
	}
	#endregion
}
