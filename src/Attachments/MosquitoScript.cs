/*
 * Runs a mosquito that starts as an egg in an attachment slot. HatchRoutine waits and then keeps
 * trying until EggHatchCheckSlot claims a free slot in the same area, then plays hatch. The
 * hatched event in that animation moves the mosquito to the claimed slot and starts its flight
 * path. Each completed path loop tries to lay a second-generation egg in the current slot. The
 * occEgg and occMosquito flags on the shared slots, plus the static mosquitoTimer, coordinate all
 * mosquitoes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Spine;

public class MosquitoScript : MonoBehaviour
{
	private SpineAnimationSystem anim;
	private Spine.Unity.SkeletonAnimation skel;
	private StatusManager statusManager;
	private PlayMakerFSM objectManager;
	private float hatchTimer;
	private Transform transitionToTransform;

	/// <summary>
	/// Because this is static, every hatch lengthens the delay for all later second-generation
	/// eggs. For example, after four hatches it is 1.0, so their first wait falls between 1.6 and
	/// 2.0 seconds.
	/// </summary>
	public static float mosquitoTimer = 0; //guess it gotta stay the same for every mosquito
	public List<string> mosquitoPaths = new List<string>();


	public bool secondGeneration = false;

	private bool hasHatched = false;

	string chosenPath;

	public Renderer eggRenderer;

	private SymptomAttachmentSlot oldSlot;

	void Start()
	{
		anim = GetComponent<SpineAnimationSystem>();
		statusManager = GetComponent<StatusManager>();
		objectManager = GetComponent<PlayMakerFSM>();

		mosquitoPaths.Shuffle();
		// Shuffling and then taking the first entry picks one random flight path per mosquito, so
		// the list must not be empty.
		chosenPath = mosquitoPaths [0];

		// Marks the starting slot as holding an egg, so LayEgg and EggHatchCheckSlot skip it.
		statusManager.attachmentSlot.occEgg = true;

		skel = GetComponent<Spine.Unity.SkeletonAnimation> ();

		skel.state.Complete += AnimationCompleteListener;
		skel.state.Event += AnimationEventListener;

		if (secondGeneration)
		{
			objectManager.SendEvent ("unlock");
		}
	}


	private void AnimationEventListener(TrackEntry trackEntry, Spine.Event e)
	{
		// By the time this event fires, EggHatchCheckSlot has switched attachmentSlot to the
		// claimed slot and stored the egg's slot in oldSlot.
		if (!statusManager.symptomIsCured && e.ToString () == "hatched") 
		{
			statusManager.attachmentSlot.occMosquito = true;

			StartCoroutine(TransitionDelay());

			mosquitoTimer += 0.25f;

			hasHatched = true;

			anim.SetAnimation (1, "idle-flying", true);
			// Each completed loop of this path animation calls LayEgg through
			// AnimationCompleteListener.
			anim.SetAnimation (2, chosenPath, true);

			objectManager.SendEvent ("hatched");
			oldSlot.occEgg = false;

			MasterAudio.PlaySound("mosquito-egg-hatching");
			GetComponent<AmbientSoundManager>().StartAmbient(0f);
		}
	}



	private void AnimationCompleteListener(TrackEntry trackEntry)
	{
		if (trackEntry.IsComplete && trackEntry.Animation.Name == chosenPath)
		{
			LayEgg ();
		}
	}



	IEnumerator TransitionDelay()
	{
		// The wait lets the hatch play before the 1.5 second flight to the new slot begins.
		yield return new WaitForSeconds (0.5f);
		LeanTween.move(gameObject, transitionToTransform.position, 1.5f);
		transform.SetParent (statusManager.attachmentSlot.transform);
	}



	bool StartHatchEgg()
	{
		transitionToTransform = EggHatchCheckSlot ();

		if (transitionToTransform != null)
		{
			// Track 100 plays hatch above the egg-idle, flying and path tracks.
			anim.SetAnimation (100, "hatch", false);
			return true;
		}
		return false;
	}




	public void UnlockMosquito()
	{
		StartCoroutine ("HatchRoutine");
	}



	public void LockMosquito()
	{
		// Stops every coroutine on this component, not only HatchRoutine, including a pending
		// TransitionDelay.
		StopAllCoroutines ();
	}




	public void CureMosquito()
	{
		if (hasHatched && statusManager.attachmentSlot.occMosquito) 
		{
			statusManager.attachmentSlot.occMosquito = false;
		}

		if (!hasHatched && statusManager.attachmentSlot.occEgg) 
		{
			statusManager.attachmentSlot.occEgg = false;
		}

		// oldSlot is set once a slot has been claimed. If the mosquito is cured between the claim
		// and the hatched event, this clears both the egg flag and the claim.
		if (!hasHatched && oldSlot != null) 
		{
			oldSlot.occEgg = false;
			statusManager.attachmentSlot.occMosquito = false;
		}
	}



	void LayEgg()
	{
		// The new egg goes into the mosquito's current slot, and only if that slot holds neither
		// an egg nor another symptom.
		if (PatientManager.instance.patientStatus == "ready" && !statusManager.symptomIsCured && !statusManager.attachmentSlot.occEgg && !statusManager.attachmentSlot.occSym) 
		{
			BlockManager.Block mosquitoBlock = BlockManager.instance.activeRecipe.blocks.Find (b => b.blockObjects.Contains (gameObject));
			// Passes the egg renderer's sorting order relative to the slot, plus the recipe block
			// that lists this mosquito, if any.
			GameObject newEgg = SymptomManager.instance.SpawnSymptom ("mosquito", statusManager.attachmentSlot.gameObject, "0/0", Vector2.zero, eggRenderer.sortingOrder - statusManager.attachmentSlot.sortingOrder, "visible", false, false, mosquitoBlock);
			BlockManager.instance.spawnedSymptoms.Add(newEgg);
			newEgg.GetComponent<MosquitoScript> ().secondGeneration = true;
			MasterAudio.PlaySound("mosquito-egg-laying");
		}
	}


	Transform EggHatchCheckSlot()
	{
		Transform hatchSlot = null;

		// Shuffling the shared list in place makes Find return a random free slot in this area. It
		// also reorders the list for every other user.
		PatientManager.instance.allAttachmentSlots.Shuffle ();

		SymptomAttachmentSlot tempSlot = PatientManager.instance.allAttachmentSlots.Find (s => !s.noMosquitoSpawn && s.area == statusManager.attachmentSlot.area && !s.occEgg && !s.occMosquito);

		if (tempSlot != null)
		{
			// Claiming the slot right away keeps other eggs from choosing it before this one
			// hatches.
			tempSlot.occMosquito = true;

			hatchSlot = tempSlot.transform;
			oldSlot = statusManager.attachmentSlot;

			statusManager.attachmentSlot = tempSlot;
		}


		return hatchSlot;
	}



	IEnumerator HatchRoutine()
	{
		if (secondGeneration) 
		{
			hatchTimer = Random.Range (0.6f + mosquitoTimer, 1f + mosquitoTimer);
		} 
		else 
		{
			hatchTimer = Random.Range (0.05f, 0.6f);
		}

		anim.SetAnimation(0, "egg-idle", true);

		while (!statusManager.symptomIsCured) 
		{
			yield return new WaitForSeconds (hatchTimer);

			if (!statusManager.symptomIsCured) 
			{
				if (StartHatchEgg ())
					break;

				// When no slot is free, the routine retries every 0.05 seconds until a slot frees
				// up or the symptom is cured.
				hatchTimer = 0.05f;
			}
		}
	}
}
