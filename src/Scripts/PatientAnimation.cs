/*
 * Drives a patient's Spine skeleton: idle body and face animations come from the front of a
 * shuffled pool matching the current AnimationMode. Spine event and completion callbacks notify
 * PatientManager, broadcast PlayMaker events, play MasterAudio sounds and move renderers between
 * the "patients-front" and "patients-back" sorting layers. Awake publishes the static instance,
 * and Start caches the managers and subscribes the listeners, so skelAnim must already be set by
 * then. Track 0 carries the body, track 1 the face and track 2 the blinking loop. Idle animations
 * play once and are replaced on completion, which keeps the idle varied.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using DarkTonic.MasterAudio;
using Spine;

public class PatientAnimation : MonoBehaviour 
{
	#region Serialized Fields

	/// <summary>
	/// ChangePatientAnimationMode looks pools up with List.Find, which takes the first pool with
	/// that poolMode, so each mode it is given needs a pool here.
	/// </summary>
	public List<AnimationPool> animationPools = new List<AnimationPool>();
	public List<string> deathAnimations = new List<string>();
	/// <summary>
	/// Reset and PatientPartsSwitch move these between the front and back sorting layers.
	/// </summary>
	public List<Renderer> patientPartRenderers = new List<Renderer>();

	#endregion

	#region Hidden Fields

	[HideInInspector]
	public AnimationPool currentAnimationPool;
	[HideInInspector]
	public SkeletonAnimation skelAnim;
	[HideInInspector]
	public static PatientAnimation instance;
	#endregion

	#region Private Fields

	private PatientManager patientManager;
	private BlockManager blockManager;

	#endregion

	#region Unity Methods

	void Awake ()
	{
		instance = this;
	}

	/// <summary>
	/// SetAnimationListeners dereferences skelAnim, so it must be assigned before this runs.
	/// </summary>
	void Start () 
	{
		patientManager = PatientManager.instance;
		blockManager = BlockManager.instance;

		SetAnimationListeners ();
	}

    #endregion

	#region Public Methods

	/// <summary>
	/// The delay is counted by a coroutine on this object rather than by Spine, and the animation
	/// then replaces whatever plays on the track; deactivating or destroying the object drops the
	/// pending call.
	/// </summary>
	public void SetAnimation (int track, string animationName, bool isLoop, float delay = 0f)
	{
		StartCoroutine(SetAnimationRoutine (track, animationName, isLoop, delay));
	}

	/// <summary>
	/// Queues after the track's current entry, with the delay handled by Spine itself.
	/// </summary>
	public void AddAnimation (int track, string animationName, bool isLoop, float delay)
	{
		skelAnim.state.AddAnimation (track, animationName, isLoop, delay);
	}

	public void ClearTrack (int track)
	{
		skelAnim.state.ClearTrack (track);
	}

	public void ResetPatientAnimation ()
	{
		ChangePatientAnimationMode (AnimationMode.Normal);

		// Clearing after the mode change wipes the idle and blinking animations it just set,
		// leaving only "init" on track 0 while the Normal pool stays current.
		skelAnim.state.ClearTracks ();
		// Resets slots that earlier animations may have altered.
		skelAnim.skeleton.SetSlotsToSetupPose ();

		skelAnim.state.SetAnimation (0, "init", false);

		foreach (var patientRenderer in patientPartRenderers) 
		{
			patientRenderer.sortingLayerName = "patients-front";
		}
	}

	public void ChangePatientAnimationMode (AnimationMode modeToChangeTo)
	{
		// Checks the outgoing pool, so the loop sound stops on every change away from Nervous;
		// Nervous to Nervous stops it and starts it again below.
		if (currentAnimationPool.poolMode == AnimationMode.Nervous) 
		{
			MasterAudio.StopAllOfSound ("nervous-patient-loop");
		}

		currentAnimationPool = animationPools.Find (a => a.poolMode == modeToChangeTo);

		// Body and face play once; AnimationCompleteListener picks the next idle when each ends.
		skelAnim.state.SetAnimation (0, GetIdleAnimation ("body"), false);
		skelAnim.state.SetAnimation (1, GetIdleAnimation ("face"), false);

		skelAnim.state.SetAnimation (2, currentAnimationPool.blinkingAnimation, true);

		if (modeToChangeTo == AnimationMode.Nervous) 
		{
			MasterAudio.PlaySound ("nervous-patient-loop");
		}
	}

	#endregion

	#region Private Methods

	private IEnumerator SetAnimationRoutine (int track, string animationName, bool isLoop, float delay)
	{
		yield return new WaitForSeconds (delay);
		skelAnim.state.SetAnimation (track, animationName, isLoop);
	}

	/// <summary>
	/// Each call adds another subscription, so calling it twice runs the handlers twice per event;
	/// DestroyAnimationListeners removes one.
	/// </summary>
	public void SetAnimationListeners ()
	{
		skelAnim.state.Complete += AnimationCompleteListener;
		skelAnim.state.Event += AnimationEventListener;
	}

	public void DestroyAnimationListeners ()
	{
		skelAnim.state.Complete -= AnimationCompleteListener;
		skelAnim.state.Event -= AnimationEventListener;
	}

	/// <summary>
	/// Symptoms holding a PickableObject that is in the foreground or picked but not attached keep
	/// their layer. Every other non-null symptom needs a RenderedParts component.
	/// </summary>
	private void PatientPartsSwitch (string switchToSortingLayer)
	{
		foreach (var patientRenderer in patientPartRenderers) 
		{
			patientRenderer.sortingLayerName = switchToSortingLayer;
		}

		for (int i = 0; i < blockManager.spawnedSymptoms.Count; i++) 
		{
			if (blockManager.spawnedSymptoms [i] != null)
			{
				bool doesSpawnedSymptomContainPickableObject = false;

				PickableObject pickableObject = blockManager.spawnedSymptoms [i].GetComponent<PickableObject> ();

				if (pickableObject != null) 
				{
					if (pickableObject.isInForeground || pickableObject.isPicked)
					{
						if (!pickableObject.isAttached)
						{
							doesSpawnedSymptomContainPickableObject = true;  
						}
					}
				}

				if (!doesSpawnedSymptomContainPickableObject) 
				{
					RenderedParts renderedParts = blockManager.spawnedSymptoms [i].GetComponent<RenderedParts> ();

					foreach (var symptomRenderer in renderedParts.renderers) 
					{
						// Renderers with no parent keep their current layer.
						if (symptomRenderer != null && symptomRenderer.transform.parent != null) 
						{
							symptomRenderer.sortingLayerName = switchToSortingLayer;
						}

					}
				}

			}
		}
	}

	private void AnimationEventListener (TrackEntry trackEntry, Spine.Event e)
	{
		// Names containing "cs-" are played as sounds of the same name even while the patient
		// editor is enabled; all other events are ignored then.
		if (e.ToString ().Contains ("cs-")) 
		{
			// custom sound events

			MasterAudio.PlaySound (e.ToString());
		}
		else 
		{
			if (!patientManager.patientEditorEnabled) 
			{
				if (e.ToString () == "patient-has-exited") 
				{
					PlayMakerFSM.BroadcastEvent ("p-exited");
					patientManager.PatientExited ();
				}

				if (e.ToString () == "death-end") 
				{
					patientManager.RestartGame ();
				}
					
				if (e.ToString () == "deathswitch") 
				{
					// Sends the patient and symptoms behind, then skips the death sound for the
					// Conspiracy pool.
					PatientPartsSwitch ("patients-back");

					PlayMakerFSM.BroadcastEvent ("p-death");

					if (currentAnimationPool.poolMode != AnimationMode.Conspiracy) 
					{
						MasterAudio.PlaySound ("patient-death");
					}
				}

				if (e.ToString () == "switchtoback") 
				{
					PatientPartsSwitch ("patients-back");
				}

				if (e.ToString () == "switchtofront") 
				{
					PatientPartsSwitch ("patients-front");
				}

				if (e.ToString () == "object-spawn") 
				{
					ObjectSpawner.instance.patientObjectSpawnPause = false;
				}

				if (e.ToString () == "hit-oven") 
				{
					// Track 100 keeps the shake above the oven skeleton's lower tracks.
					OvenManager.instance.ovenSkel.state.SetAnimation (100, "shake", false);
				}

				if (e.ToString () == "land-on-floor") 
				{
					ShakerManager.instance.Shake(2, 1, 0.4f, 0.4f);
				}

				if (e.ToString () == "oven-to-back")
				{
					for (int i = 0; i < patientManager.ovenRenderers.Count; i++) 
					{
						// Index 0 is skipped in both oven events, so the first oven renderer never
						// changes layer.
						if (i != 0) 
						{
							patientManager.ovenRenderers [i].sortingLayerName = "patients-back";
						} 
					}
				}

				if (e.ToString () == "oven-to-front") 
				{
					for (int i = 0; i < patientManager.ovenRenderers.Count; i++) 
					{
						if (i != 0) 
						{
							patientManager.ovenRenderers [i].sortingLayerName = "patients-front";
						} 
					}
				}
			}
		}
	}

	/// <summary>
	/// Shuffles the pool in place and returns its first entry; any part other than "body" uses
	/// facePool, and an empty pool throws on index 0.
	/// </summary>
	private string GetIdleAnimation (string part)
	{
		if (part == "body") 
		{
			currentAnimationPool.bodyPool.Shuffle ();

			return currentAnimationPool.bodyPool [0];
		}

		currentAnimationPool.facePool.Shuffle ();

		return currentAnimationPool.facePool [0];
	}

	private void AnimationCompleteListener (TrackEntry trackEntry)
	{
		if (!patientManager.patientEditorEnabled) 
		{
			if (trackEntry.IsComplete ==true) 
			{
				string animationName = trackEntry.Animation.Name;
				int trackIndex = trackEntry.TrackIndex;

				// This branch runs whatever patientStatus is, restarting the body idle once the
				// entry finishes.
				if (animationName.Contains ("enter")) 
				{
					// Patient enter animation has finished, let patient manager know

					patientManager.PatientEntered ();
					PlayMakerFSM.BroadcastEvent ("p-entered");

					skelAnim.state.SetAnimation (0, GetIdleAnimation ("body"), false);
				} 
				else 
				{
					if (patientManager.patientStatus != "init") 
					{
						// The death check comes before the track checks, so a death animation ends
						// the patient on any track.
						if (animationName.Contains ("death")) 
						{
							PlayMakerFSM.BroadcastEvent ("p-exited");
							patientManager.PatientExited ();
						}
						else if (trackIndex == 0) 
						{
							skelAnim.state.SetAnimation (0, GetIdleAnimation ("body"), false);
						} 
						else if (trackIndex == 1 || trackIndex == 5) 
						{
							skelAnim.state.SetAnimation (1, GetIdleAnimation ("face"), false);
						}
					}
				}

			}
		}

	}
			
	#endregion	

	#region Helpers

	public enum AnimationMode
	{
		Normal,
		Poisoned,
		Nervous,
		Dancing,
		Quack1,
		Jumpy,
		Sleeping,
		Conspiracy,
		Quack,
		Drunken,
		QuackBoss1,
		QuackBoss2,
		QuackBoss3,
		QuackBoss4,
		QuackBoss5,
		Shady
	}

	/// <summary>
	/// This class reads only poolMode, bodyPool, facePool and blinkingAnimation.
	/// </summary>
	[Serializable]
	public class AnimationPool 
	{
		public AnimationMode poolMode;
		public List<string> bodyPool = new List<string> ();
		public List<string> facePool = new List<string> ();
		public string blinkingAnimation = string.Empty;
		public string entryAnimation = string.Empty;
		public string exitAnimation = string.Empty;
		public string customDeathAnimation = string.Empty;
	}

	#endregion
}
