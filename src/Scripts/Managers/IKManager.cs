/*
 * Runs the challenge in which the player drags the patient's left arm, right arm and head to
 * target positions. IKChallengeRoutine spawns a symptom and waits for other code to clear
 * waitingForUnlock and then waitingForLedger. It then picks one challenge per requested part, sets
 * the targets and activates the handlers. AnchorReachedTarget counts down the parts reached and
 * cures the symptom when none remain, while OverlayManager reads ikChallengeStatus when
 * deactivating the ledger.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Spine.Unity;
using UnityEngine;

public class IKManager : MonoBehaviour
{
	[Serializable]
	public class IKChallenge
	{
		public string animation = string.Empty;
		public Vector2 targetPosition;
	}

	[HideInInspector] public GameObject armLeftTarget;
	[HideInInspector] public PuppetHandler armLeftHandler;
	public List<IKChallenge> armLeftChallenges = new List<IKChallenge>();

	[HideInInspector] public GameObject armRightTarget;
	[HideInInspector] public PuppetHandler armRightHandler;
	public List<IKChallenge> armRightChallenges = new List<IKChallenge>();

	[HideInInspector] public GameObject headTarget;
	[HideInInspector] public PuppetHandler headHandler;
	public List<IKChallenge> headChallenges = new List<IKChallenge>();

	private PuppetManager puppetManager;
	private SymptomManager symptomManager;

	[HideInInspector]
	public List<string> challengeParts = new List<string>();

	private GameObject ikSymptom; // reference to ik challenge symptom, so we can send cured event

	[HideInInspector] public bool puppetHandlerIsGrabbed;

	[HideInInspector] public bool waitingForLedger;
	[HideInInspector] public bool waitingForUnlock; // checks if ik challenge symptom is unlocked

	[HideInInspector] public OverlayButton ledgerButton;
	[HideInInspector] public Collider2D ledgerColl;
	[HideInInspector] public SkeletonAnimation ledgerSkel;

	[HideInInspector] public string ikChallengeStatus = string.Empty; // spawned -> ledger-out -> active

	private int challengeStepsCount;

	[HideInInspector] public bool didSpawnIKChallenge;

	[HideInInspector] public static IKManager instance;

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		puppetManager = PuppetManager.instance;
		symptomManager = SymptomManager.instance;
	}

	/// <summary>
	/// Also stops the running challenge routine, so nothing resumes after the flags are cleared.
	/// </summary>
	public void ResetEverything()
	{
		StopAllCoroutines();

		ledgerColl.enabled = false;
		ikSymptom = null;

		ikChallengeStatus = string.Empty;
		didSpawnIKChallenge = false;

		armLeftHandler.ResetHandler();
		armRightHandler.ResetHandler();
		headHandler.ResetHandler();

		waitingForUnlock = false;
		waitingForLedger = false;

		challengeStepsCount = 0;

		puppetHandlerIsGrabbed = false;
	}

	/// <summary>
	/// A leading L, R or H becomes a part prefix, so L2 becomes arm-left-2. Any other string,
	/// including random, is returned unchanged.
	/// </summary>
	private string ParseIKAnim(string anim)
	{
		var parsedString = anim;
		if (anim.StartsWith("L"))
		{
			parsedString = "arm-left-" + anim.Remove(0, 1);
		}
		if (anim.StartsWith("R"))
		{
			parsedString = "arm-right-" + anim.Remove(0, 1);
		}
		if (anim.StartsWith("H"))
		{
			parsedString = "head-" + anim.Remove(0, 1);
		}
		return parsedString;
	}

	public void StartIKChallenge(string armLeftAnim, string armRightAnim, string headAnim, BlockManager.Block block)
	{
		StartCoroutine(IKChallengeRoutine(armLeftAnim, armRightAnim, headAnim, block));
	}

	public IEnumerator IKChallengeRoutine(string armLeftAnim, string armRightAnim, string headAnim, BlockManager.Block block)
	{
		ikChallengeStatus = "spawned";

		waitingForUnlock = true;

		// Kept so AnchorReachedTarget can later send the cured event.
		ikSymptom = symptomManager.SpawnSymptom("special/ik-challenge", GameObject.Find("slot-head-1"), "0/0", Vector2.zero, 0, "visible", false, false, block);

		while (waitingForUnlock)
		{
			yield return new WaitForEndOfFrame();
		}
		ikChallengeStatus = "ledger-out";

		if (armLeftAnim != "L0")
		{
			armLeftAnim = ParseIKAnim(armLeftAnim);
		}
		if (armRightAnim != "R0")
		{
			armRightAnim = ParseIKAnim(armRightAnim);
		}
		if (headAnim != "H0")
		{
			headAnim = ParseIKAnim(headAnim);
		}

		// Parts marked L0, R0 or H0 keep an empty challenge, so PuppetManager receives an empty
		// animation name for them.
		IKChallenge armLeftC = new IKChallenge();
		IKChallenge armRightC = new IKChallenge();
		IKChallenge headC = new IKChallenge();

		if (armLeftAnim != "L0")
		{
			if (armLeftAnim != "random")
			{
				// The parsed name must match a listed challenge. With random, the first entry
				// after Shuffle is taken.
				armLeftC = armLeftChallenges.Find((c) => c.animation == armLeftAnim);
			}
			else
			{
				// random selection
				armLeftChallenges.Shuffle();
				armLeftC = armLeftChallenges[0];
			}
			armLeftTarget.transform.position = armLeftC.targetPosition;
			// Adds one step per active part; for example, both arms and no head gives 2, which
			// AnchorReachedTarget counts down.
			challengeStepsCount += 1;
		}
		if (armRightAnim != "R0")
		{
			if (armRightAnim != "random")
			{
				armRightC = armRightChallenges.Find((c) => c.animation == armRightAnim);
			}
			else
			{
				// random selection
				armRightChallenges.Shuffle();
				armRightC = armRightChallenges[0];
			}
			armRightTarget.transform.position = armRightC.targetPosition;
			challengeStepsCount += 1;
		}
		if (headAnim != "H0")
		{
			if (headAnim != "random")
			{
				headC = headChallenges.Find((c) => c.animation == headAnim);
			}
			else
			{
				// random selection
				headChallenges.Shuffle();
				headC = headChallenges[0];
			}
			headTarget.transform.position = headC.targetPosition;
			challengeStepsCount += 1;
		}

		puppetManager.ActivateIK(armLeftC.animation, armRightC.animation, headC.animation);

		// Because this ID contains IK, the ledger overlay takes OverlayManager's IK branches, and
		// its close routine clears waitingForLedger.
		ledgerButton.buttonID = "challenge-IK";
		MasterAudio.PlaySound("ledger-slide");
		ledgerSkel.state.AddAnimation(10, "activate-ik", false, 0.0f);
		ledgerSkel.state.AddAnimation(10, "idle-ik", true, 0.0f);

		waitingForLedger = true;

		ledgerColl.enabled = true;

		// The ledger cannot release the routine for at least 1 s.
		yield return new WaitForSeconds(1.0f);

		while (waitingForLedger)
		{
			yield return new WaitForEndOfFrame();
		}
		ikChallengeStatus = "active";
		didSpawnIKChallenge = true;

		if (armLeftAnim != "L0")
		{
			armLeftHandler.ActivateHandler();
		}
		if (armRightAnim != "R0")
		{
			armRightHandler.ActivateHandler();
		}
		if (headAnim != "H0")
		{
			headHandler.ActivateHandler();
		}
	}

	public void AnchorReachedTarget(string anchorName)
	{
		MasterAudio.PlaySound("ik-patient-lock");

		// Unknown anchor names play the sound but do not reduce the count.
		switch (anchorName)
		{
			case "anchor-left-arm":
				armLeftHandler.TargetReached();
				challengeStepsCount--;
				break;
			case "anchor-right-arm":
				armRightHandler.TargetReached();
				challengeStepsCount--;
				break;
			case "anchor-head":
				headHandler.TargetReached();
				challengeStepsCount--;
				break;
		}

		// Clamped to zero, so an extra call cannot leave a negative count behind for the next
		// challenge.
		if (challengeStepsCount <= 0)
		{
			challengeStepsCount = 0;

			ledgerColl.enabled = false;
			ledgerSkel.state.SetAnimation(10, "deactivate", false);

			ikSymptom.GetComponent<PlayMakerFSM>().SendEvent("cured");
			ikSymptom = null;

			ikChallengeStatus = string.Empty;
		}
	}

	/// <summary>
	/// Unlike ResetEverything, this leaves the coroutine running, and leaves the ledger collider,
	/// symptom and grab flag as they are. A routine waiting on either flag then moves past its
	/// loop.
	/// </summary>
	public void ResetAllHandlers()
	{
		ikChallengeStatus = string.Empty;
		didSpawnIKChallenge = false;

		armLeftHandler.ResetHandler();
		armRightHandler.ResetHandler();
		headHandler.ResetHandler();

		waitingForUnlock = false;
		waitingForLedger = false;

		challengeStepsCount = 0;
	}
}
