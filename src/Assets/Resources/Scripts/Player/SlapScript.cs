using UnityEngine;

// Sits on the hand tip: a fast swipe of the hand charges the slapper, and a charged hand slaps the active SlapSymptom it hits.
public class SlapScript : MonoBehaviour {

	public delegate void OnSlapperChargedEvent();
	public event OnSlapperChargedEvent OnSlapperCharged;

	[HideInInspector]
	public float mouseSpeed;

	bool isCharged;
	Vector3 lastMousePos;
	WunderTool wunderTool;

	[HideInInspector]
	public static SlapScript instance;
	void Awake() {
		instance = this;
	}

	void Start() {
		wunderTool = WunderTool.instance;
		lastMousePos = Input.mousePosition;
	}

	void Update() {
		// pixels the pointer moved this frame
		mouseSpeed = Vector3.Distance(Input.mousePosition, lastMousePos);
		lastMousePos = Input.mousePosition;

		bool canSlap = wunderTool.toolIsActive && wunderTool.currentTool == "hand" && wunderTool.pickedObject == null;
		if(!isCharged && canSlap && mouseSpeed > 50f) {
			isCharged = true;
			if(OnSlapperCharged != null) {
				OnSlapperCharged();
			}
		} else if(isCharged && (!canSlap || mouseSpeed < 2f)) {
			isCharged = false;
		}
	}

	void OnTriggerEnter2D(Collider2D coll) {
		SlapSymptom slapSymptom = coll.GetComponent<SlapSymptom>();
		if(isCharged && slapSymptom != null && slapSymptom.isActive) {
			isCharged = false;
			if(!slapSymptom.doNotAnimateOnSlap) {
				slapSymptom.skelAnim.state.SetAnimation(slapSymptom.slapAnimTrack, "slapped", false);
			}
			slapSymptom.objectManager.SendEvent("slapped");
		}
	}
}
