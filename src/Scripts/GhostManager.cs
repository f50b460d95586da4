/*
 * Manages the ghosts that act against the patient, each tied to one entry in ghosts by its
 * ghostType string. StartGhost binds a scene object to its entry, starts GhostRoutine and
 * subscribes to the ghost's Spine events. GhostRoutine waits until the patient is ready, then
 * loops GhostAction, which moves the ghost and plays a random "action-N" animation. Events fired
 * by those animations reach AnimationEventListener, which spawns obstacles, scares the patient or
 * starts the confuser. StopGhost undoes the binding and, if the patient lives, MakeGhostSlappable
 * turns the ghost into a stunned slap target.
 */
using System;
using System.Collections;
using System.Linq;
using System.Timers;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using Spine;
using Spine.Unity;

public class GhostManager : MonoBehaviour {
	[HideInInspector]
	public static GhostManager instance;

	[Serializable]
	public class Ghost {
		public string ghostType;
		[HideInInspector]
        public Transform ghostTransform;
		[HideInInspector]
		public SkeletonAnimation ghostSkelAnim;
		public List<SymptomAttachmentSlot> attachmentSlots = new List<SymptomAttachmentSlot>();
		[HideInInspector]
		public SlapSymptom slapSymptom;
		[HideInInspector]
		public SymptomAttachmentSlot ghostSlot;
		[HideInInspector]
		public Coroutine routine;
		[HideInInspector]
		public bool hasEventListener;
		public float ghostWaitMin;
		public float ghostWaitMax;
		/// <summary>
		/// Number of "action-N" animations the skeleton has; GhostAction picks one from 1 to this
		/// value.
		/// </summary>
		public int amountOfActions;

		[HideInInspector]
		public bool isActive;
	}

	public List<Ghost> ghosts = new List<Ghost>();

	public GameObject obstacleEngineer;
	public GameObject obstacleThrower;

	Transform throwerGhostBoneLeft;
	Transform throwerGhostBoneRight;

	public List<Vector2> throwerPositions = new List<Vector2>();
	public List<Vector2> smokerPositions = new List<Vector2>();

	PatientManager patientManager;
	PatientAnimation patientAnimation;

    void Awake () {
		instance = this;
	}

    void Start () {
		patientManager = PatientManager.instance;
		patientAnimation = PatientAnimation.instance;
    }

	/// <summary>
	/// While a ghost is subscribed (started and not yet stopped) its world rotation is forced
	/// upright each frame, so a ghost parented to a rotating body slot does not tilt with it.
	/// </summary>
	void Update () {
		foreach(Ghost ghost in ghosts) {
			if(ghost.hasEventListener) {
            	ghost.ghostTransform.rotation = Quaternion.Euler(0, 0, 0);
			}
		}
	}

	// Ghost event listener

	void SetGhostEventListener(Ghost ghost) {
		// The flag keeps the shared handler from being added twice to the same AnimationState,
		// which would run every event twice.
		if(ghost.hasEventListener) { return; }
		ghost.ghostSkelAnim.state.Event += AnimationEventListener;
		ghost.hasEventListener = true;
	}

	void RemoveGhostEventListener(Ghost ghost) {
		if(!ghost.hasEventListener) { return; }
		ghost.ghostSkelAnim.state.Event -= AnimationEventListener;
		ghost.hasEventListener = false;
	}

	/// <summary>
	/// One handler serves every subscribed ghost, so it cannot tell which ghost fired; it switches
	/// on the event's string form and each case acts for the ghost type whose animations emit that
	/// event.
	/// </summary>
	void AnimationEventListener (TrackEntry trackEntry, Spine.Event e) {
		switch(e.ToString()) {
			// EVENTS FOR ENGINEER GHOST
			case "spawn-hammer":
				// The engineer is found again by type because the event carries no reference to
				// the ghost that raised it.
				Ghost engineerGhost = ghosts.Find(g => g.ghostType == "engineer");
				SpawnEngineerObstacle(engineerGhost);
				break;

			// EVENTS FOR SCARER GHOST
			case "scarer":
				// Replaces whatever the patient plays on track 0 with a single run of "scared".
				patientAnimation.skelAnim.state.SetAnimation(0, "scared", false);
				break;
			
			// EVENTS FOR THROWER GHOST
			case "thrower-left":
				SpawnThrowerObstacle("left");
				break;

			case "thrower-right":
				SpawnThrowerObstacle("right");
				break;

			// EVENTS FOR CONFUSER GHOST
			case "confuser":
				WunderTool.instance.StartConfuser();
				break;

			// EVENTS FOR ALL GHOSTS
			case "appear":
				DarkTonic.MasterAudio.MasterAudio.PlaySound("ghosts-appear");
				break;
			
			case "disappear":
				DarkTonic.MasterAudio.MasterAudio.PlaySound("ghosts-disappear");
				break;
		}
	}

	// Start or stop ghost

	public void StartGhost(GameObject ghost, string ghostType, SlapSymptom slapSymptom) {
		// Unknown ghostType yields null here and throws on the next line; an already active ghost
		// is left untouched.
		Ghost chosenGhost = ghosts.Find(g => g.ghostType == ghostType);

		if(!chosenGhost.isActive) {
			chosenGhost.isActive = true;
			chosenGhost.ghostTransform = ghost.transform;
			chosenGhost.slapSymptom = slapSymptom;
			chosenGhost.ghostSkelAnim = ghost.GetComponent<SkeletonAnimation>();
			// The coroutine handle is kept so StopGhost can end the endless action loop.
			chosenGhost.routine = StartCoroutine(GhostRoutine(ghostType));

			SetGhostEventListener(chosenGhost);
		}
	}

	public void StopGhost(string ghostType, bool patientStillAlive) {
		Ghost chosenGhost = ghosts.Find(g => g.ghostType == ghostType);

		// Inactive ghosts are skipped, so calling this for every type, as StopAllGhosts does, is
		// harmless.
		if(chosenGhost.isActive) {
			chosenGhost.isActive = false;
			if(chosenGhost.routine != null) {
				StopCoroutine(chosenGhost.routine);
			}
			RemoveGhostEventListener(chosenGhost);
			// Clearing track 0 stops the current action animation so no further action events fire
			// after the listener is gone.
			chosenGhost.ghostSkelAnim.state.ClearTrack(0);
			chosenGhost.ghostTransform.GetComponent<SpineSlotFader>().FadeOutAllSlots(2, 0);

            if(patientStillAlive) {
				StartCoroutine(MakeGhostSlappable(chosenGhost));
			}

			if(ghostType == "confuser") {
				// Needed because confuser actions and events call StartConfuser, which stays on
				// otherwise.
				WunderTool.instance.StopConfuser();
			}
		}
	}

	/// <summary>
	/// Runs after the one-second wait so the fade-out from StopGhost plays first; then the ghost is
	/// detached from any body slot, made slappable and reset to its setup pose with all tracks
	/// empty.
	/// </summary>
	static IEnumerator MakeGhostSlappable (Ghost ghost) {
		yield return new WaitForSeconds(1);
		ghost.ghostTransform.SetParent(null);
		ghost.slapSymptom.isActive = true;
		ghost.ghostSkelAnim.skeleton.SetBonesToSetupPose();
		ghost.ghostSkelAnim.state.ClearTracks();

		// Stops the action sound loop for the types that have one; the engineer has no entry here.
		switch(ghost.ghostType) {
			case "smoker":
				DarkTonic.MasterAudio.MasterAudio.StopAllOfSound("ghosts-action-smoker");
				break;
			case "scarer":
				DarkTonic.MasterAudio.MasterAudio.StopAllOfSound("ghosts-action-scarer");
				break;
			case "thrower":
				DarkTonic.MasterAudio.MasterAudio.StopAllOfSound("ghosts-action-thrower");
				break;
			case "confuser":
				DarkTonic.MasterAudio.MasterAudio.StopAllOfSound("ghosts-action-confuser");
				break;
		}

		// The "init", "appear" and looping "stunned" animations are queued one after another on
		// track 0, one frame after the tracks were cleared.
		yield return new WaitForEndOfFrame();
		ghost.ghostSkelAnim.state.SetAnimation(0, "init", false);
		ghost.ghostSkelAnim.state.AddAnimation(0, "appear", false, 0);
		ghost.ghostSkelAnim.state.AddAnimation(0, "stunned", true, 0);
		DarkTonic.MasterAudio.MasterAudio.PlaySound("ghosts-stunned");
	}

	/// <summary>
	/// Each of these five types must exist in ghosts, or its Find returns null and StopGhost
	/// throws.
	/// </summary>
	public void StopAllGhosts (bool patientStillAlive) {
		StopGhost("engineer", patientStillAlive);
		StopGhost("scarer", patientStillAlive);
		StopGhost("thrower", patientStillAlive);
		StopGhost("smoker", patientStillAlive);
		StopGhost("confuser", patientStillAlive);
	}

	// Ghost Routine

	IEnumerator GhostRoutine (string ghostType) {
		Ghost chosenGhost = ghosts.Find(g => g.ghostType == ghostType);

		bool waitForPatientNude = true;

		List<GameObject> noNullSpawnedSymptoms = new List<GameObject>();
		// Ten end-of-frame waits happen before spawnedSymptoms is read; null entries are then
		// dropped before the visibility check.
		for(int i = 0; i < 10; i++) {
			yield return new WaitForEndOfFrame();
		}
		foreach(GameObject symptom in BlockManager.instance.spawnedSymptoms) {
			if(symptom != null) { 
				noNullSpawnedSymptoms.Add(symptom);
			}
		}
		// If any symptom is "hidden" or "autodetect", the ghost also waits for the patient to be
		// nude; otherwise only the "ready" status is awaited.
		if(noNullSpawnedSymptoms.Find(s => s.GetComponent<StatusManager>().visibility == "hidden" || s.GetComponent<StatusManager>().visibility == "autodetect") == null) {
			waitForPatientNude = false;
		}

		while(patientManager.patientStatus != "ready") {
			yield return new WaitForEndOfFrame();
		}

		while(waitForPatientNude) {
			if(patientManager.isNude) {waitForPatientNude = false;}
			yield return new WaitForEndOfFrame();
		}

		// Random.Range with floats includes both ends, so the first action comes 1 to 1.5 seconds
		// after the waits finish.
		yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 1.5f));

		// WorkObject for thrower
		switch(ghostType) {
			case "thrower":
				// The thrower's bone transforms are found by scene name once, before the first
				// action, because SpawnThrowerObstacle reads them when throw events arrive.
				throwerGhostBoneLeft = GameObject.Find("thrower-ghost-throwbone-left").transform;
				throwerGhostBoneRight = GameObject.Find("thrower-ghost-throwbone-right").transform;
				break;
		}

		// Endless loop; only StopCoroutine in StopGhost ends it, and each wait is drawn anew
		// between ghostWaitMin and ghostWaitMax.
		while(true) {
			GhostAction(ghostType, chosenGhost, chosenGhost.amountOfActions);
			yield return new WaitForSeconds(UnityEngine.Random.Range(chosenGhost.ghostWaitMin, chosenGhost.ghostWaitMax));
		}
	}

	/// <summary>
	/// The position list is shuffled and its first element used as the random pick: thrower and
	/// smoker use fixed screen positions, all other types jump to a random attachment slot.
	/// </summary>
	void GhostAction (string ghostType, Ghost ghost, int amountOfActions) {
		switch(ghostType) {
			case "thrower":
				DarkTonic.MasterAudio.MasterAudio.PlaySound("ghosts-action-thrower");
				ListExtensions.Shuffle(throwerPositions);
				ghost.ghostTransform.position = throwerPositions[0];
				break;
			case "smoker":
				ShakerManager.instance.Shake(0.8f, 1.5f, 2, 0.4f);
				DarkTonic.MasterAudio.MasterAudio.PlaySound("ghosts-action-smoker");
				ListExtensions.Shuffle(smokerPositions);
				ghost.ghostTransform.position = smokerPositions[0];
				break;
			default:
				ListExtensions.Shuffle(ghost.attachmentSlots);
				ghost.ghostTransform.position = ghost.attachmentSlots[0].transform.position;
				break;
		}

		// The engineer is parented to the chosen slot so it follows the patient;
		// attachmentSlots[0] stays that slot until the next action, which is the slot
		// SpawnEngineerObstacle uses.
		if(ghostType == "engineer") {
			ghost.ghostTransform.SetParent(ghost.attachmentSlots[0].transform);
		}

		if(ghostType == "confuser") {
			ShakerManager.instance.Shake(0.8f, 1.5f, 2, 0.4f);
			DarkTonic.MasterAudio.MasterAudio.PlaySound("ghosts-action-confuser", 1, null, 0.4f);
			WunderTool.instance.StartConfuser();
		}

		if(ghostType == "scarer") {
			ShakerManager.instance.Shake(1f, 2.5f, 2, 2);

			DarkTonic.MasterAudio.MasterAudio.PlaySound("ghosts-action-scarer");
		}

		ghost.ghostTransform.localEulerAngles = Vector3.zero;
		// Random.Range with ints excludes the maximum: with amountOfActions 3, Range(1, 4) yields
		// 1 to 3, so "action-1" to "action-3".
		ghost.ghostSkelAnim.state.SetAnimation(0, "action-" + UnityEngine.Random.Range(1, amountOfActions + 1), false);
	}

    // obstacles

	void SpawnEngineerObstacle (Ghost engineerGhost) {
		// The hammer appears at the ghost with a random tilt of -45 to 45 degrees and draws one
		// order above the slot it sits on.
		GameObject newHammer = Instantiate(obstacleEngineer, engineerGhost.ghostTransform.position, Quaternion.Euler(new Vector3(0, 0, UnityEngine.Random.Range(-45f, 45f))));
		newHammer.GetComponent<Renderer>().sortingOrder = engineerGhost.attachmentSlots[0].sortingOrder + 1;

		// If slot is a head slot, change the sorting order
		string slotArea = engineerGhost.attachmentSlots[0].area;
		if(slotArea.Contains("head") || slotArea.Contains("eye") || slotArea.Contains("mouth") || slotArea.Contains("nose")) {
			// Example: a slot with sortingOrder 20 gives the hammer 21, or 171 when its area names
			// head, eye, mouth or nose.
			newHammer.GetComponent<Renderer>().sortingOrder += 150;
		}

		// Parenting to the slot keeps the hammer on the moving body part.
		newHammer.transform.SetParent(engineerGhost.attachmentSlots[0].transform);
	}

	void SpawnThrowerObstacle (string dir) {
		Vector2 pos;
		// Any dir other than "left" uses the right bone.
		pos = dir == "left" ? throwerGhostBoneLeft.position : throwerGhostBoneRight.position;
		Instantiate(obstacleThrower, pos, Quaternion.Euler(new Vector3(0, 0, UnityEngine.Random.Range(-45f, 45f))));
	}
}
