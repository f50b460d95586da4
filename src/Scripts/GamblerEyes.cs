/*
 * Runs a three-eye shell game on a Spine skeleton. The eyes open and close, then a shuffle
 * animation plays on track 0. When it completes, the eye colliders are enabled and the golden
 * eye's new slot is derived from that shuffle's endPositions. Pressing an eye disables all
 * colliders and either spends one of three rounds (golden) or costs 2 wax. All eyes then reopen,
 * followed by another shuffle or, once cured, the "cured" event to the PlayMaker FSM.
 * StopGamblerEyes clears the tracks and stops the coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using DarkTonic.MasterAudio;

public class GamblerEyes : MonoBehaviour {

	SkeletonAnimation skel;
	bool isCured;

	[System.Serializable]
	public class GamblerEye {
		public Collider2D coll;
		public bool isGolden;
	}
	public List<GamblerEye> eyes = new List<GamblerEye>();
	/// <summary>
	/// Each golden pick decrements this, and at 0 the symptom is cured; the shuffle number is
	/// 4-roundsLeft, giving shuffles 1, 2 and 3.
	/// </summary>
	int roundsLeft = 3;

	/// <summary>
	/// The 1-based slot of the golden eye, matching the order of the eyes list and the set-golden-N
	/// animation names.
	/// </summary>
	int currentGoldPosition = 2;
	string currentGamblerAnimation = string.Empty;

	[System.Serializable]
	public class GamblerAnimation {
		public string animation = string.Empty;
		public List<int> endPositions = new List<int>();
	}
	public List<GamblerAnimation> gamblerAnimations = new List<GamblerAnimation>();
	string[] shuffleMods = new string[] { "a", "b"};

	PlayMakerFSM fsm;

	// Use this for initialization
	void Start () {
		fsm = GetComponent<PlayMakerFSM>();
		skel = GetComponent<SkeletonAnimation>();
		skel.state.Complete += AnimationCompleteListener;
		foreach (GamblerEye eye in eyes) {
			eye.coll.enabled = false;
		}
	}

	void OnDestroy() {
		skel.state.Complete -= AnimationCompleteListener;
	}

	public void StartGamblerEyes () {
		StartCoroutine(StartGamblerEyesRoutine());
	}

	public void StopGamblerEyes () {
		foreach (GamblerEye eye in eyes) {
			eye.coll.enabled = false;
		}
		skel.state.ClearTracks();
		StopAllCoroutines();
	}

	IEnumerator StartGamblerEyesRoutine () {
		MasterAudio.PlaySound("gambler-eyes-idle");

		List<int> eyeList = new List<int> {1,2,3};

		skel.state.SetAnimation(1,"open-eye-"+eyeList[0],false);
		skel.state.SetAnimation(2,"open-eye-"+eyeList[1],false);
		skel.state.SetAnimation(3,"open-eye-"+eyeList[2],false);
		yield return new WaitForSeconds(1f);
		skel.state.SetAnimation(3,"close-eyes",false);
		yield return new WaitForSeconds(1.5f);
		EyeShuffler();
	}

	public void EyePressed (Collider2D coll) {
		foreach (GamblerEye eye in eyes) {
			eye.coll.enabled = false;
		}

		GamblerEye pressedEye = eyes.Find(e=>e.coll==coll);
		StartCoroutine(EyePressed(pressedEye));
	}

	void SetGoldenEye () {

		skel.state.SetAnimation(99,"set-non-gold",false);
		foreach (GamblerEye eye in eyes) {
			eye.isGolden = false;
		}

		GamblerAnimation gambAnim = gamblerAnimations.Find(g=>g.animation==currentGamblerAnimation);
		// endPositions lists, for each final slot in order, the slot it came from; the index where
		// the old position appears, plus one, is the new slot. For example, endPositions {3,1,2}
		// with gold at 2 gives index 2, so gold moves to slot 3.
		currentGoldPosition = (gambAnim.endPositions.FindIndex(g=>g==currentGoldPosition))+1;
		skel.state.SetAnimation(100,"set-golden-"+currentGoldPosition,false);
		eyes[currentGoldPosition-1].isGolden = true;
	}

	IEnumerator EyePressed (GamblerEye eye) {

		List<int> eyeList = new List<int> {1,2,3};

		// if eye is gold, reduce rounds //else take sanity
		if (eye.isGolden) {
			roundsLeft--;
			if (roundsLeft == 0) {
				isCured = true;
			}
		} else {
			HealthManager.instance.ModifyWax(-2);
		}
		// open the pressed eye and the two others
		int soreEyeNum = (eyes.FindIndex(e=>eye.coll==e.coll)) + 1;
		skel.state.SetAnimation(1,"clicked-eye-"+soreEyeNum,false);
		eyeList.Remove(soreEyeNum);

		skel.state.SetAnimation(2,"open-eye-"+eyeList[0],false);
		skel.state.SetAnimation(3,"open-eye-"+eyeList[1],false);

		if (!isCured) {
			MasterAudio.PlaySound("gambler-eyes-idle");
		} else {
			MasterAudio.PlaySound("gambler-eyes-cured");
		}

		yield return new WaitForSeconds(1f);

		skel.state.SetAnimation(3,"close-eyes",false);

		yield return new WaitForSeconds(1.5f);
		
		// continue series
		if (!isCured) {
			EyeShuffler();
		} else {
			fsm.SendEvent("cured");
		}
	}

	void EyeShuffler () {
		// Picks variant a or b at random, since the int Range excludes 2; with 3 rounds left this
		// gives shuffle-1-a or shuffle-1-b.
		string shuffleAnimation = "shuffle-" + (4-roundsLeft) + "-" + shuffleMods[UnityEngine.Random.Range(0,shuffleMods.Length)];
		currentGamblerAnimation = shuffleAnimation;
		skel.state.SetAnimation(0,shuffleAnimation,false);
	}

	void AnimationCompleteListener (Spine.TrackEntry trackEntry) {
		if (trackEntry.IsComplete) {
			string animation = trackEntry.Animation.Name;
			if (animation.Contains("shuffle")) {
				foreach (GamblerEye eye in eyes) {
					eye.coll.enabled = true;
				}
				skel.state.SetAnimation(1,"glow-loop",true);
				SetGoldenEye();
			}
		}
	}
}
