/*
 * Runs the train scene as a Spine skeleton with one looping idle animation per track, and plays
 * the game-start and game-end sequences on track 100 above them. GameStartSequence picks a hue
 * target for the current act. Update eases a hue value toward it inside a MaterialPropertyBlock,
 * and LateUpdate pushes that block to the train renderers only when it has changed. Spine
 * callbacks link back to PatientManager: the "game-start" event starts the game, the finished
 * start animation hides the object, and the finished end animation clears waitingForEndSequence.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine;


public class TrainSequence : MonoBehaviour {

	#region "Variables"
	SkeletonAnimation skel;
    [HideInInspector]
    public static TrainSequence instance;
    /// <summary>
    /// Shared property block holding the "_Hue" value, which LateUpdate applies to every renderer
    /// in trainRenderers.
    /// </summary>
    MaterialPropertyBlock mBlock;
	public List<Renderer> trainRenderers = new List<Renderer>();
	/// <summary>
	/// Set whenever mBlock changes, so LateUpdate writes to the renderers once per change rather
	/// than every frame.
	/// </summary>
	bool updateTSRenderer = false;
	/// <summary>
	/// Indexed by act minus one, so act 1 uses entry 0. This list and hueTargetSpeeds need an entry
	/// for every act that can start.
	/// </summary>
	public List <float> hueTargets = new List<float>();
	public List <float> hueTargetSpeeds = new List<float>();
	bool gameStartSequence;
	float hue = 0;
	public float hueTarget = 0;
	public float hueTargetSpeed;
	#endregion

	#region "Awake"
	private void Awake() {
        instance = this;
    }
	#endregion
	
	#region "Start"
	void Start () {
		
		mBlock = new MaterialPropertyBlock();
		skel  = GetComponent<SkeletonAnimation>();
		skel.state.Event += AnimationEventListener;
        skel.state.Complete += AnimationCompleteListener;
		// Each background layer loops on its own track so all of them play together. Track 100
		// later layers the sequence animations on top.
		skel.state.SetAnimation(0, "idle-buildings", true);
		skel.state.SetAnimation(1, "idle-fg", true);
		skel.state.SetAnimation(2, "idle-mg", true);
		skel.state.SetAnimation(3, "idle-rails", true);
		skel.state.SetAnimation(4, "idle-rocks", true);
		skel.state.SetAnimation(5, "idle-sun", true);
		skel.state.SetAnimation(6, "idle-train", true);
		skel.state.SetAnimation(7, "idle-tree-fg", true);
		skel.state.SetAnimation(8, "idle-trees-mid", true);
		skel.state.SetAnimation(9, "idle-snow", true);
		skel.state.SetAnimation(10, "idle-skyline", true);
        skel.state.SetAnimation(11, "idle-objects-1", true);
        skel.state.SetAnimation(12, "idle-objects-2", true);
        skel.state.SetAnimation(13, "idle-clouds", true);
        skel.state.SetAnimation(14, "idle-mountain-tiny", true);
        skel.state.SetAnimation(15, "idle-mountain-normal", true);
        skel.state.SetAnimation(16, "idle-mountain-huge", true);
	   
	}
	#endregion

	#region "Animation end sequence"
	public void GameStartSequence() {

		
		hueTarget = hueTargets[PatientManager.instance.currentAct - 1];
		hueTargetSpeed = hueTargetSpeeds[PatientManager.instance.currentAct - 1];
		AlmanachManager.instance.DeactivateAlmanach();
		skel.state.SetAnimation(100, "game-start", false);
		gameStartSequence = true;
		// Fades the playlist to silence over 0.6 s while the zoom sound plays.
		DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(0f, 0.6f);
		DarkTonic.MasterAudio.MasterAudio.PlaySound("main-menu-zoom");
		ShakerManager.instance.Shake(1.2f, 2.5f, 0.4f, 0.4f);
		if(PatientManager.instance.debugsEnabled == false) {
			MenuSystem.instance.SetAudioVolume(MenuSystem.instance.masterVolume);
        }
	}

	/// <summary>
	/// Reactivates the object and resets the hue to 0 at once. It then clears all tracks and the
	/// pose so the idle loops restart from the setup pose. This idle set differs from Start: track
	/// 5 (sun) and track 13 (clouds) stay empty, and track 12 plays "idle-comets".
	/// </summary>
	public void GameEndSequence() {
		skel.timeScale = 1;
		this.gameObject.SetActive(true);
		
		hueTarget = 0;
		hue = 0;
		gameStartSequence = false;
		mBlock.SetFloat("_Hue", 0);
		updateTSRenderer = true;
		AlmanachManager.instance.DeactivateAlmanach();
		
		skel.state.ClearTracks ();
		skel.skeleton.SetSlotsToSetupPose ();
		skel.skeleton.SetBonesToSetupPose ();

		skel.state.SetAnimation(0, "idle-buildings", true);
		skel.state.SetAnimation(1, "idle-fg", true);
		skel.state.SetAnimation(2, "idle-mg", true);
		skel.state.SetAnimation(3, "idle-rails", true);
		skel.state.SetAnimation(4, "idle-rocks", true);
		skel.state.SetAnimation(6, "idle-train", true);
		skel.state.SetAnimation(7, "idle-tree-fg", true);
		skel.state.SetAnimation(8, "idle-trees-mid", true);
		skel.state.SetAnimation(9, "idle-snow", true);
		skel.state.SetAnimation(10, "idle-skyline", true);
        skel.state.SetAnimation(11, "idle-objects-1", true);
        skel.state.SetAnimation(12, "idle-comets", true);
	    skel.state.SetAnimation(14, "idle-mountain-tiny", true);
        skel.state.SetAnimation(15, "idle-mountain-normal", true);
        skel.state.SetAnimation(16, "idle-mountain-huge", true);
		skel.state.SetAnimation(100, "game-end", false);

		
		
	}

	#endregion
	
	#region "Update"
	void Update () {
		if(PatientManager.instance.debugsEnabled == true) {
			// Debug-only speed toggles. F9 switches between 1× and 10× speed and F10 between 1×
			// and 1.25×. Pressing either key while sped up returns to 1×, and speeding up stops
			// the zoom sound.
			if (Input.GetKeyDown("f9")) {
				if(skel.timeScale == 1) {
					skel.timeScale = 10;
					DarkTonic.MasterAudio.MasterAudio.StopAllOfSound("main-menu-zoom");
				}
				else {
					skel.timeScale = 1;
				}
			}

			if (Input.GetKeyDown("f10")) {
				if(skel.timeScale == 1) {
					skel.timeScale = 1.25f;
					DarkTonic.MasterAudio.MasterAudio.StopAllOfSound("main-menu-zoom");
				}
				else {
					skel.timeScale = 1;
				}
			}
		}

		// Moves hue toward hueTarget at hueTargetSpeed per second and ends the ease on arrival.
		// For example, with hue 0, target 0.5 and speed 0.25, the hue arrives after two seconds.
		if(gameStartSequence == true && hue != hueTarget) {
			if(hue < hueTarget) {
				hue += Time.deltaTime * hueTargetSpeed;
				if(hue >= hueTarget) {
					hue = hueTarget;
					gameStartSequence = false;
				}
			}
			else {
				hue -= Time.deltaTime * hueTargetSpeed;
				if(hue <= hueTarget) {
					hue = hueTarget;
					gameStartSequence = false;
				}
			}
			mBlock.SetFloat("_Hue", hue);
			updateTSRenderer = true;
		}
	}

	void LateUpdate() {
		if(updateTSRenderer == true) {
			foreach(Renderer trainRenderer in trainRenderers) {
				trainRenderer.SetPropertyBlock(mBlock);
			}
			
			updateTSRenderer = false;
		}
	}

	
	/// <summary>
	/// Spine events are matched by their string form. The "gold-start" event replaces the
	/// tiny-mountain loop on track 14 with a gold glow.
	/// </summary>
	void AnimationEventListener (TrackEntry trackEntry, Spine.Event e) {
		
		if(e.ToString() == "game-start") {
            PatientManager.instance.StartGame(1.2f);
		}

		if(e.ToString() == "gold-start") {
			skel.state.SetAnimation(14, "idle-gold-glow", true);
		}

	
	}

	/// <summary>
	/// Names are matched with Contains, so any animation whose name includes "game-start" or
	/// "game-end" triggers these actions.
	/// </summary>
	void AnimationCompleteListener (TrackEntry trackEntry) {
        if(trackEntry.IsComplete) {
            string animName = trackEntry.Animation.Name;
            if(animName.Contains("game-start")) {
                // Hiding the object also stops its Update and LateUpdate until GameEndSequence
                // reactivates it.
                this.gameObject.SetActive(false);
            }
			if(animName.Contains("game-end")) {
                PatientManager.instance.waitingForEndSequence = false;
            }
        }

    }
	#endregion
}
