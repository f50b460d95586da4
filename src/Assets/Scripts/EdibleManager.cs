/*
 * Runs one edible challenge as a coroutine. It spawns a challenge symptom on the "slot-head-1"
 * object and waits until waitingForUnlock is cleared. It then picks a random curing animation for
 * the chosen edible, shows it on the ledger, and waits for the ledger before asking the object
 * spawner for the edibles. Finally it polls until the patient is dead or the block holds at most
 * one object, then closes the ledger and cures the symptom. edibleChallengeStatus moves from
 * "spawned" to "ledger-out" to "active" and back to empty.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;
using HutongGames.PlayMaker;
using AdvancedInspector;
using Spine.Unity;
using System.Collections.Generic;
using MovementEffects;
using UnityTools;

public class EdibleManager : MonoBehaviour 
{
	#region Variables
	/// <summary>
	/// Cached in Start from the other managers' static instances, so these stay null until Start
	/// has run.
	/// </summary>
	ObjectSpawner objectSpawner;
	PatientManager patientManager;
	SymptomManager symptomManager;	

	[HideInInspector] public SkeletonAnimation demoPill;
	[HideInInspector] public SkeletonAnimation demoBeetle;
	[HideInInspector] public SkeletonAnimation demoGem;
	[HideInInspector] public SkeletonAnimation demoJelly;
	[HideInInspector] public SkeletonAnimation demoCoin;

	/// <summary>
	/// Both flags are set true by the challenge routine and polled every frame; the routine moves
	/// past each wait only when outside code clears the matching flag.
	/// </summary>
	public bool waitingForLedger;
	public bool waitingForUnlock;

	public string edibleChallengeStatus = string.Empty;
	[HideInInspector] public bool useLedger = true;

	[HideInInspector] public OverlayButton ledgerButton;
	[HideInInspector] public Collider2D ledgerColl;
	[HideInInspector] public SkeletonAnimation ledgerSkel;


	/// <summary>
	/// Assigned in Awake, so other scripts can reach the most recently awoken EdibleManager from
	/// their own Start.
	/// </summary>
	[HideInInspector] public static EdibleManager instance;
	#endregion
	#region Events
	void Awake()
	{
		EdibleManager.instance = this;
	}

	void Start()
	{
		this.objectSpawner = ObjectSpawner.instance;
		this.patientManager = PatientManager.instance;
		this.symptomManager = SymptomManager.instance;		
	}
	#endregion
	#region Methods

	/// <summary>
	/// Stops any challenge routine still running before clearing its flags, so a new challenge
	/// never overlaps an old one; the ledger collider stays disabled until the next routine turns
	/// it on after its delay.
	/// </summary>
	public void ResetEverything()
	{
		StopAllCoroutines();
		this.edibleChallengeStatus = string.Empty;
		useLedger = true;
		waitingForUnlock = false;
		waitingForLedger = false;
		this.ledgerColl.enabled = false;
	}

	public void StartEdibleChallenge(string edibleName, int amount, BlockManager.Block block)
	{
		ResetEverything();
		StartCoroutine( StartEdibleChallengeRoutine(edibleName, amount, block) );
	}

	public IEnumerator StartEdibleChallengeRoutine(string edibleName, int amount, BlockManager.Block block)
	{
		this.edibleChallengeStatus = "spawned";
		GameObject edibleSymptom = this.symptomManager.SpawnSymptom("special/edible-challenge", GameObject.Find("slot-head-1"), "0/0", Vector2.zero, 0, "visible", false, false, block);
		this.waitingForUnlock = true;
		
		while(this.waitingForUnlock)
		{
			yield return new WaitForEndOfFrame();
		}	

		this.edibleChallengeStatus = "ledger-out";

		int animAmount = 1;
		int curingAnim = 1;
		useLedger = true;
		
		switch(edibleName)
		{
			case "pill":
			animAmount = 30;
			// The integer overload of Random.Range excludes the upper bound, so with 30 animations
			// this picks 1 to 30 inclusive; the number is used as the Spine animation name and is
			// later passed to the spawner as text.
			curingAnim = Random.Range(1, animAmount+1);
			demoPill.skeleton.SetToSetupPose();
			demoPill.state.SetAnimation(0, curingAnim.ToString(), false);

			ledgerButton.buttonID = "challenge-edibles-pill";
			break;

			// The deadly pill turns the ledger off: there is no demo animation, no slide-in, and
			// the routine skips the ledger wait.
			case "pill-deadly":
			animAmount = 30;
			curingAnim = Random.Range(1, animAmount+1);
			useLedger = false;
			break;

			case "beetle":
			animAmount = 33;
			curingAnim = Random.Range(1, animAmount+1);
			demoBeetle.skeleton.SetToSetupPose();
			demoBeetle.state.SetAnimation(0, curingAnim.ToString(), false);

			ledgerButton.buttonID = "challenge-edibles-beetle";
			break;

			case "gem":
			animAmount = 24;
			curingAnim = Random.Range(1, animAmount+1);
			demoGem.skeleton.SetToSetupPose();
			demoGem.state.SetAnimation(0, curingAnim.ToString(), false);

			ledgerButton.buttonID = "challenge-edibles-gem";
			break;

			case "jelly":
			animAmount = 81;
			curingAnim = Random.Range(1, animAmount+1);
			demoJelly.skeleton.SetToSetupPose();
			demoJelly.state.SetAnimation(0, curingAnim.ToString(), false);

			ledgerButton.buttonID = "challenge-edibles-jelly";
			break;

			case "coin":
			animAmount = 36;
			curingAnim = Random.Range(1, animAmount+1);
			demoCoin.skeleton.SetToSetupPose();
			demoCoin.state.SetAnimation(0, curingAnim.ToString(), false);

			ledgerButton.buttonID = "challenge-edibles-coin";
			break;
		}

		// Show ledger
		if(useLedger)
		{
			MasterAudio.PlaySound("ledger-slide");
			this.ledgerSkel.state.SetAnimation(10, "activate-edibles", false);
			this.ledgerSkel.state.AddAnimation(11, "idle-edibles", true, 0f);
		}

		this.waitingForLedger = true;

		// This delay runs even when useLedger is false, and the ledger collider is enabled
		// afterward in both cases.
		yield return new WaitForSeconds(1.25f);
		
		this.ledgerColl.enabled = true;

		if(useLedger)
		{
			while(this.waitingForLedger)
			{
				yield return new WaitForEndOfFrame();
			}
		}

		this.edibleChallengeStatus = "active";

		objectSpawner.SpawnEdibles(edibleName, amount, animAmount, curingAnim.ToString(), block, useLedger);
		
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		// Ends either on patient death or once one object or none remains in block.blockObjects.
		while(this.patientManager.patientStatus != "dead" && block.blockObjects.Count > 1)
		{
			yield return new WaitForEndOfFrame();
		}
		this.ledgerColl.enabled = false;

		if(useLedger)
		{
			this.ledgerSkel.state.SetAnimation(10, "deactivate", false);
		}

		// The completion event is broadcast only when the patient survived, but the symptom is
		// sent "cured" either way.
		if(this.patientManager.patientStatus != "dead")
		{
			PlayMakerFSM.BroadcastEvent("edible-complete");
		}
		edibleSymptom.GetComponent<PlayMakerFSM>().SendEvent("cured");
		this.edibleChallengeStatus = string.Empty;
	}
	#endregion
}
