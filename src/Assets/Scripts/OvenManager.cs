/*
 * Drives the oven. It opens and closes the door while burnable objects are carried, burns whatever
 * sits in its attachment area, and fills an ash bar whose height is 1.4 units times currentAsh
 * over maxAsh. When ash reaches maxAsh while the patient status is "exited" or "init", the oven is
 * marked full and the lever lights up; pulling the lever spawns scrap ash and subtracts maxAsh.
 * During the epilogue the same lever spawns buns instead, up to ten. Ash added while the oven is
 * full waits in coroutines until a lever pull clears the full flag.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;
using HutongGames.PlayMaker;
using AdvancedInspector;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using Spine.Unity;
using MovementEffects;
using UnityTools;

public class OvenManager : MonoBehaviour
{
	#region Variables
	[HideInInspector] public AttachmentArea ovenAttachmentArea;
	[HideInInspector] public Collider2D ovenLeverCollider;
	[HideInInspector] public SkeletonAnimation ovenLeverSkel;
	[HideInInspector] public SkeletonAnimation ovenSkel;

	[HideInInspector] public ParticleSystem smokeParticles;

	[HideInInspector] public static OvenManager instance;

	private GameObject ovenObject;
	private bool isOvenDoorClosed = true;
	private bool isBurnableObjectPicked = false;
	/// <summary>
	/// Seconds left before an open door closes itself; it only counts down while no burnable object
	/// is held.
	/// </summary>
	private float doorTimer = 2;

	/// <summary>
	/// Can exceed maxAsh; the bar is capped at full height, but the surplus is kept for the next
	/// cycle.
	/// </summary>
	public int currentAsh = 0;
	public int maxAsh;
	
	[HideInInspector] public GameObject ashBar;
	[HideInInspector] public int tempAsh = 0;

	private bool ovenIsFull = false;

	public Hyperlink ovenLeverHyperlink;

	/// <summary>
	/// Counts buns spawned from the epilogue lever; TryActivateEpilogueLever and UseEpilogueLever
	/// stop at ten.
	/// </summary>
	public int bunsSpawned = 0;
	bool epilogueLeverActive = false;
	#endregion
	#region Events
	void Awake()
	{
		OvenManager.instance = this;
	}
	
	// Use this for initialization
	void Start () 
	{		
		this.ovenSkel.state.SetAnimation(1, "flames-idle", true);
		if(currentAsh <= maxAsh)
		{
			// With currentAsh 3 and maxAsh 6, the bar moves to 0.7 over 1.25 seconds.
			LeanTween.moveLocalY(ashBar, 1.4f * ((float)currentAsh / (float)maxAsh), 1.25f);
		}
		else
		{
			LeanTween.moveLocalY(ashBar, 1.4f, 1.25f);
		}
	}

	/// <summary>
	/// Acts only on a door that is already open: it treats the object as released and shortens the
	/// countdown to half a second.
	/// </summary>
	public void ResetOvenDoor()
	{
		if(!isOvenDoorClosed)
		{
			isBurnableObjectPicked = false;
			doorTimer = 0.5f;
		}
	}
	
	void Update()
	{
		if(!isBurnableObjectPicked && !isOvenDoorClosed)
		{
			if(doorTimer > 0)
			{
				doorTimer -= Time.deltaTime;
				
				// The door closes only when the subtraction crosses below zero; the timer is then
				// pinned at zero so this branch does not fire again.
				if(doorTimer < 0)
				{
					doorTimer = 0;
					this.ovenSkel.state.SetAnimation(3, "closing", false);
					MasterAudio.PlaySound("oven-door");
					isOvenDoorClosed = true;
				}
			}
		}
	}

	/// <summary>
	/// Takes the first occupant of the attachment area, so at least one is expected; the area is
	/// cleared afterward so the next burnable can take the slot.
	/// </summary>
	public void ObjectBurned()
	{
		ovenObject = ovenAttachmentArea.occupiedBy[0];
		ovenObject.GetComponent<PickableObject>().SetUnpickable();

		AddAsh(ovenObject.GetComponent<PickableObject>().ashValue);

		// Every non-null renderer is moved to the "background" sorting layer.
		for(int i=0; i<ovenObject.GetComponent<RenderedParts>().renderers.Count; i++)
		{
			if(ovenObject.GetComponent<RenderedParts>().renderers[i] != null)
			{
				ovenObject.GetComponent<RenderedParts>().renderers[i].sortingLayerName = "background";
			}
		}

		PlayMakerFSM fsm = PlayMakerFSM.FindFsmOnGameObject(ovenObject, "object-manager");
		fsm.SendEvent("burned");

		this.ovenSkel.state.SetAnimation(10, "flames-burn", false);

		MasterAudio.PlaySound("oven-burning-short");

		ovenAttachmentArea.occupiedBy.Clear();
		
		smokeParticles.Play();
	}

	public void ResetTempAsh()
	{
		currentAsh = currentAsh - tempAsh;
		tempAsh = 0;
		LeanTween.moveLocalY(ashBar, 1.4f * ((float)currentAsh / (float)maxAsh), 1.25f);
	}

	public void ResetAsh(int resetTo)
	{
		currentAsh = resetTo;
		LeanTween.moveLocalY(ashBar, 1.4f * ((float)currentAsh / (float)maxAsh), 1.25f);
	}

	public void AddAsh(int ashValue)
	{
		// Ash accumulates only once the persistent trigger "almanach-acquired" is set, and never
		// at act 5, position 27.
		if(SavegameSystem.instance.persistentTriggers.Find(t => t.triggerID == "almanach-acquired").triggerBool)
		{
			if(PatientManager.instance.currentAct == 5 && PatientManager.instance.currentPosition == 27)
			{
				return;
			}

			StartCoroutine( AddAshRoutine(ashValue) );
		}
	}

	/// <summary>
	/// Ash that arrives while the oven is full is applied only after LeverPulledRoutine clears
	/// ovenIsFull, and it can then fill the oven again straight away.
	/// </summary>
	IEnumerator AddAshRoutine(int ashValue)
	{
		while(this.ovenIsFull)
		{
			yield return new WaitForEndOfFrame();
		}

		currentAsh += ashValue;
		tempAsh += ashValue;
		if(currentAsh <= maxAsh)
		{
			LeanTween.moveLocalY(ashBar, 1.4f * ((float)currentAsh / (float)maxAsh), 1.25f);
		}
		else
		{
			LeanTween.moveLocalY(ashBar, 1.4f, 1.25f);
		}

		TestIfOvenIsFull();
	}

	public void TestIfOvenIsFull()
	{
		// The full state latches only while the patient status is "exited" or "init"; otherwise
		// the check repeats on the next ash addition.
		if(!this.ovenIsFull && currentAsh >= maxAsh)
		{
			if(PatientManager.instance.patientStatus == "exited" || PatientManager.instance.patientStatus == "init")
			{
				this.ovenIsFull = true;
				MasterAudio.PlaySound("lupe-detected-slow");
				ovenLeverSkel.state.SetAnimation(0, "glow-fade-in", false);
				ovenLeverSkel.state.AddAnimation(0, "glow-idle", true, 0f);
				ovenLeverCollider.enabled = true;
				if(!isOvenDoorClosed)
				{
					doorTimer = 0;
					this.ovenSkel.state.SetAnimation(3, "closing", false);
					MasterAudio.PlaySound("oven-door");
					isOvenDoorClosed = true;
				}
			}
		}
	}

	public void LeverPulled()
	{
		if(!AlmanachManager.instance.isOpen)
		{
			if(!PatientManager.instance.epilogueIsActive)
			{
				StartCoroutine( LeverPulledRoutine() );
			}
			else
			{
				UseEpilogueLever();
			}
		}
	}

	/// <summary>
	/// The hyperlink stays disabled for the whole routine and is re-enabled at the end; the first
	/// wait is longer when the door has to close first.
	/// </summary>
	public IEnumerator LeverPulledRoutine()
	{
		this.ovenLeverHyperlink.isActive = false;

		this.ovenLeverSkel.state.SetAnimation(0, "glow-fade-out", false);
		this.ovenLeverSkel.state.SetAnimation(1, "activated", false);
		ovenLeverCollider.enabled = false;
		if(!isOvenDoorClosed)
		{
			doorTimer = 0;
			this.ovenSkel.state.SetAnimation(3, "closing", false);
			MasterAudio.PlaySound("oven-door");
			isOvenDoorClosed = true;
			yield return new WaitForSeconds(0.55f);
		}
		else
		{
			yield return new WaitForSeconds(0.15f);
		}

		this.ovenSkel.state.SetAnimation(2, "burning", false);
		MasterAudio.PlaySound("oven-burning");

		yield return new WaitForSeconds(0.50f);
		
		ObjectSpawner.instance.SpawnObjects("scrap-ash", 1, null, true, Vector3.zero);
		
		// Surplus ash carries over: 8 ash with maxAsh 6 leaves 2, and the bar drops to about 0.47.
		currentAsh -= maxAsh;
		
		if(currentAsh <= maxAsh)
		{
			LeanTween.moveLocalY(ashBar, 1.4f * ((float)currentAsh / (float)maxAsh), 1.25f);
		}
		else
		{
			LeanTween.moveLocalY(ashBar, 1.4f, 1.25f);
		}
		
		MasterAudio.PlaySound("oven-lever-pressed");
		
		// Clearing the flag releases any AddAshRoutine waiting in its loop.
		ovenIsFull = false;

		ovenLeverHyperlink.isActive = true;
	}

	/// <summary>
	/// Opens the door only if it was closed; the two-second timer starts counting once the object
	/// is no longer held.
	/// </summary>
	public void BurnableObjectPicked()
	{
		isBurnableObjectPicked = true;
		if(isOvenDoorClosed)
		{
			this.ovenSkel.state.AddAnimation(3, "opening", false, 0f);
			MasterAudio.PlaySound("oven-door");
			isOvenDoorClosed = false;
			doorTimer = 2;
		}
	}
	
	public void BurnableObjectDropped()
	{
		isBurnableObjectPicked = false;
		doorTimer = 2;
	}

	/// <summary>
	/// Empties the ash count, clears the full flag and puts the lever skeleton back to its setup
	/// pose at double animation speed, with its hyperlink left off until TryActivateEpilogueLever.
	/// </summary>
	public void SetupEpilogueLever()
	{
		this.currentAsh = 0;
		this.ovenIsFull = false;
		this.ovenLeverSkel.timeScale = 2;
		ovenLeverSkel.skeleton.SetSlotsToSetupPose();
		ovenLeverSkel.skeleton.SetBonesToSetupPose();
		ovenLeverSkel.state.SetAnimation(0, "init", false);
		ovenLeverSkel.state.SetAnimation(1, "tint-act-1", false);
		this.ovenLeverHyperlink.isActive = false;
	}

	public void TryActivateEpilogueLever()
	{
		if(this.bunsSpawned < 10 && !this.epilogueLeverActive)
		{
			this.epilogueLeverActive= true;
			this.ovenLeverHyperlink.isActive = true;
			this.ovenLeverCollider.enabled = true;
			ovenLeverSkel.state.SetAnimation(0, "glow-fade-in", false);
		}
	}

	public void UseEpilogueLever()
	{
		bunsSpawned++;
		// The collider is disabled for a quarter second, which spaces out pulls; it is re-enabled
		// only if the lever is still active by then.
		StartCoroutine(ShortEpiLeverCollDeactivate());
		ovenLeverSkel.state.SetAnimation(1, "activated", false);
		MasterAudio.PlaySound("oven-lever-pressed");
		

		ObjectSpawner.instance.SpawnObjects("special/bun", 1, null, true, Vector3.zero);

		if(this.bunsSpawned >= 10)
		{
			this.DeactivateEpilogueLever();
		}
	}

	public void DeactivateEpilogueLever()
	{
		if(this.epilogueLeverActive)
		{
			this.epilogueLeverActive = false;
			this.ovenLeverHyperlink.isActive = false;
			this.ovenLeverCollider.enabled = false;
			ovenLeverSkel.state.SetAnimation(0, "glow-fade-out", false);
		}
	}

	IEnumerator ShortEpiLeverCollDeactivate()
	{
		ovenLeverCollider.enabled = false;
		yield return new WaitForSeconds(0.25f);

		if(epilogueLeverActive)
		{
			ovenLeverCollider.enabled = true;
		}
	}
	#endregion
	#region Specifics
	/// <summary>
	/// The Inspect attributes name the predicate methods below, which decide when each field is
	/// shown in the inspector: spawn settings appear only for Spawn events, and specialEventOrder
	/// only for special events.
	/// </summary>
	[System.Serializable]
	public class OvenEvent
	{
		public OvenEventType eventType;
		public bool isSpecialEvent;
		[Inspect("IsSpecialEvent")] public int specialEventOrder;

		[Inspect("IsOvenEventSpawn")] public string objectToSpawn = string.Empty;
		[Inspect("IsOvenEventSpawn")] public int amountToSpawn = 1;
		[Inspect("IsOvenEventSpawn")] public bool rotateOnSpawn = true;
		[Inspect("IsOvenEventSpawn")] public Vector3 offsetSpawnPos = Vector3.zero;		
		
		bool IsOvenEventSpawn(){return this.eventType == OvenEventType.Spawn;}
		bool IsOvenEventBirdLetter(){return this.eventType == OvenEventType.BirdLetter;}

		bool IsSpecialEvent(){return this.isSpecialEvent;}
	}

	public enum OvenEventType
	{
		Spawn,
		BirdLetter,
		SpecialPatient
	}

	#endregion
}
