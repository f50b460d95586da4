/*
 * Moves the player's tool to the pointer each frame, mirrored while confused, and sheds a leech on
 * fast horizontal motion. With the hand it picks, carries, drops, feeds or pins PickableObjects.
 * Tool switches run as one coroutine at a time and keep the hand and needle colliders and the lupe
 * camera off until the switch animation completes. pickedObject is the shared state: PickObject
 * sets it, CarryObject moves it each frame while the button is held, and DropObject clears it,
 * then pins it, feeds it to the mouth or reports "dropped". Each outcome goes to the object's FSM
 * as a named event.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Spine;
using Spine.Unity;

public class WunderTool : MonoBehaviour {

	[HideInInspector]
	public static WunderTool instance;

	public GameObject wundertool;
	public SkeletonAnimation wundertoolSkel;
	public GameObject handTip;
	public Camera lupeCamera;

	public string currentTool = "hand";
	public bool toolIsActive = true;
	public bool allowClicking;
	public bool allowCursorMove = true;

	[HideInInspector]
	public GameObject pickedObject;

	[Serializable]
	public class LeechPosition {
		public Vector3 position;
		public int occupiedBy;
	}

	public List<LeechPosition> leechPositions = new List<LeechPosition>();
	[HideInInspector]
	public int leechAmount;

	bool isConfused;
	float toolSpeedX;
	Coroutine switchRoutine;

	void Awake () {
		instance = this;
	}

	void Start () {
		SetToolObjects ();
	}

	void Update () {
		// Reset each frame, so frames without cursor movement report zero speed to the leech and
		// carry code.
		toolSpeedX = 0f;
		if (allowCursorMove) {
			Vector3 p = Camera.main.ScreenToWorldPoint (Input.mousePosition);
			if (isConfused) {
				// Reflects the point through the camera centre: camera at x 0 and pointer at x 3
				// give x -3.
				p = Camera.main.transform.position * 2f - p;
			}
			Vector3 t = wundertool.transform.position;
			// World units per second; frames with zero delta, as when time is paused, report 0.
			toolSpeedX = Time.deltaTime > 0f ? (p.x - t.x) / Time.deltaTime : 0f;
			wundertool.transform.position = new Vector3 (p.x, p.y, t.z);
		}
		// One Detach call per frame, on the first listed leech, for as long as the speed stays
		// above 30.
		if (leechAmount > 0 && Mathf.Abs (toolSpeedX) > 30f) {
			LeechScript.allLeeches[0].Detach ();
		}

		if (allowClicking && toolIsActive && currentTool == "hand" && Input.GetMouseButtonDown (0)) {
			wundertoolSkel.state.SetAnimation (10, "use-hand", false);
			PickableObject picked = PickableAtTool ();
			if (picked != null) {
				PickObject (picked);
			}
		}

		// Checked after the pick, so an object picked this frame is carried in the same frame.
		if (pickedObject != null) {
			if (Input.GetMouseButtonUp (0)) {
				DropObject ();
			} else {
				CarryObject ();
			}
		}
	}

	// tool switching

	public void WundertoolSwitch (string tool, float delay = 0) {
		// Only the latest request runs; an interrupted switch leaves toolIsActive false until the
		// new routine finishes.
		if (switchRoutine != null) {
			StopCoroutine (switchRoutine);
		}
		switchRoutine = StartCoroutine (SwitchRoutine (tool, delay));
	}

	IEnumerator SwitchRoutine (string tool, float delay) {
		if (delay > 0f) {
			yield return new WaitForSeconds (delay);
		}
		// Asking for the active tool does nothing, but asking for the same tool while it is
		// inactive replays the switch.
		if (tool == currentTool && toolIsActive) {
			yield break;
		}
		if (pickedObject != null) {
			DropObject ();
		}
		if (currentTool == "lupe") {
			LupeDetection.instance.FadeLupeMask ("out");
		}
		// SetToolObjects reads toolIsActive, so the colliders and the lupe camera stay off during
		// the switch animation.
		toolIsActive = false;
		currentTool = tool;
		SetToolObjects ();

		TrackEntry switchEntry = wundertoolSkel.state.SetAnimation (0, "switch-" + tool, false);
		while (!switchEntry.IsComplete) {
			yield return null;
		}
		wundertoolSkel.state.SetAnimation (0, tool + "-idle", true);
		toolIsActive = true;
		SetToolObjects ();
		if (tool == "lupe") {
			LupeDetection.instance.FadeLupeMask ("in");
		}
	}

	/// <summary>
	/// Only the hand tip and needle tip colliders are toggled; each is enabled only while its tool
	/// is current and active.
	/// </summary>
	void SetToolObjects () {
		SetColliders (handTip, "hand");
		SetColliders (NeedleSystem.instance.needleTip, "needle");
		ResetLupeCamera ();
	}

	void SetColliders (GameObject toolObject, string tool) {
		foreach (Collider2D coll in toolObject.GetComponents<Collider2D> ()) {
			coll.enabled = toolIsActive && currentTool == tool;
		}
	}

	public void ResetLupeCamera () {
		lupeCamera.enabled = toolIsActive && currentTool == "lupe";
	}

	// confuser ghost: the tool moves mirrored around the screen centre

	public void StartConfuser () {
		isConfused = true;
	}

	public void StopConfuser () {
		isConfused = false;
	}

	// the hand: pick, carry, drop, pin

	List<Collider2D> CollidersAtTool () {
		List<Collider2D> colliders = new List<Collider2D> ();
		Vector2 p = wundertool.transform.position;
		// A linecast from the point to itself serves as a point query for the colliders under the
		// tool.
		foreach (RaycastHit2D hit in Physics2D.LinecastAll (p, p)) {
			colliders.Add (hit.collider);
		}
		return colliders;
	}

	PickableObject PickableAtTool () {
		// The first collider under the tool whose owner is pickable and not yet picked wins.
		PickableObject[] pickables = FindObjectsOfType<PickableObject> ();
		foreach (Collider2D coll in CollidersAtTool ()) {
			foreach (PickableObject p in pickables) {
				if (p.col == coll && p.isPickable && !p.isPicked) {
					return p;
				}
			}
		}
		return null;
	}

	void PickObject (PickableObject p) {
		pickedObject = p.gameObject;
		p.isPicked = true;
		// Leaving an area frees its slot, so that area's isReady can become true again.
		if (p.attachmentArea != null) {
			p.attachmentArea.GetComponent<AttachmentArea> ().occupiedBy.Remove (pickedObject);
		}
		p.attachmentArea = null;
		p.isAttached = false;

		Rigidbody2D r = pickedObject.GetComponent<Rigidbody2D> ();
		if (p.unparentWhenPicked) {
			pickedObject.transform.SetParent (null);
			r.isKinematic = false;
			p.col.isTrigger = false;
		}
		// With no velocity or gravity and rotation frozen, only CarryObject moves and tilts the
		// object.
		r.velocity = Vector2.zero;
		r.gravityScale = 0f;
		r.constraints = RigidbodyConstraints2D.FreezeRotation;

		if (p.bringToFrontMode == PickableObject.BringToFrontModeEnum.WhenPicked) {
			p.BringToFront ();
		}
		if (p.attachmentAreaStrings.Contains ("oven")) {
			OvenManager.instance.BurnableObjectPicked ();
		}
		MasterAudio.PlaySound (p.customPickSound != string.Empty ? p.customPickSound : "picked-default");
		p.objectManagerFSM.SendEvent ("picked");
	}

	// the pick point follows the tool; the object swings with the tool's speed and turns at its rotation speed
	void CarryObject () {
		PickableObject p = pickedObject.GetComponent<PickableObject> ();
		Transform t = pickedObject.transform;
		// Maps z from 0..360 to -180..180: 350 becomes -10.
		float angle = t.localEulerAngles.z > 180f ? t.localEulerAngles.z - 360f : t.localEulerAngles.z;
		float step = p.rotationSpeed * Time.deltaTime;
		// The target tilt is -toolSpeedX times wigglePower, clamped to ±45, and the angle moves
		// toward it by at most rotationSpeed times deltaTime. For example, speed 10, wigglePower
		// 2, angle 0 and rotationSpeed 60 at 0.02 s give a target of -20, a step of 1.2 and a new
		// angle of -1.2.
		angle += Mathf.Clamp (Mathf.Clamp (-toolSpeedX * p.wigglePower, -45f, 45f) - angle, -step, step);
		t.localEulerAngles = new Vector3 (0f, 0f, angle);

		// Shifts the object so its pickPoint lands on the tool, without changing z.
		Vector3 offset = wundertool.transform.position - p.pickPoint.position;
		offset.z = 0f;
		t.position += offset;
		// Zeroed every frame so the body does not drift under physics between moves.
		pickedObject.GetComponent<Rigidbody2D> ().velocity = Vector2.zero;
	}

	public void DropObject () {
		GameObject obj = pickedObject;
		PickableObject p = obj.GetComponent<PickableObject> ();
		Rigidbody2D r = obj.GetComponent<Rigidbody2D> ();
		// Cleared before any event is sent, so handlers see nothing carried.
		pickedObject = null;
		p.isPicked = false;
		r.constraints = RigidbodyConstraints2D.None;
		r.drag = 1f;
		r.gravityScale = 1f;
		wundertoolSkel.state.SetAnimation (10, "hand-idle", false);
		if (p.attachmentAreaStrings.Contains ("oven")) {
			OvenManager.instance.BurnableObjectDropped ();
		}

		StatusManager statusManager = obj.GetComponent<StatusManager> ();
		// attachmentArea is cleared on pick, so a non-null value at release pins the object first;
		// eating needs isEdible and a mouth-hitbox under the tool.
		if (p.attachmentArea != null) {
			PinObject (p.attachmentArea, obj);
		} else if (statusManager != null && statusManager.isEdible && CollidersAtTool ().Exists (c => c.name == "mouth-hitbox")) {
			p.ObjectEaten ();
			p.objectManagerFSM.SendEvent ("eaten");
		} else {
			p.objectManagerFSM.SendEvent ("dropped");
		}
	}

	public void PinObject (GameObject area, GameObject obj) {
		AttachmentArea attachmentArea = area.GetComponent<AttachmentArea> ();
		PickableObject p = obj.GetComponent<PickableObject> ();
		Rigidbody2D r = obj.GetComponent<Rigidbody2D> ();
		// No capacity check is made here; isReady is what compares occupiedBy with maxOccupation.
		attachmentArea.occupiedBy.Add (obj);
		p.attachmentArea = area;
		p.isAttached = true;
		p.col.isTrigger = true;
		r.velocity = Vector2.zero;
		r.isKinematic = true;
		r.constraints = RigidbodyConstraints2D.FreezeAll;
		obj.transform.SetParent (area.transform);

		// Snapping applies only when the object lists this area's name; the first match is used.
		PickableObject.WantedAttachmentArea wanted = p.attachmentAreas.Find (w => w.areaName == attachmentArea.areaName);
		if (wanted != null && wanted.snap) {
			obj.transform.localPosition = wanted.snapPosition;
			if (!wanted.dontSnapRotate) {
				obj.transform.localEulerAngles = new Vector3 (0f, 0f, wanted.snapRotation);
			}
		}
		MasterAudio.PlaySound (p.customAttachmentSound != string.Empty ? p.customAttachmentSound : "attached-default");
		p.objectManagerFSM.SendEvent ("attached");
	}

	// leeches sit on the least occupied position on the tool

	public LeechPosition GetNewLeechPosition () {
		// Needs at least one position. With counts 1, 0, 0 the second position is returned and its
		// count becomes 1, since ties keep the earlier one.
		LeechPosition leastOccupied = leechPositions[0];
		foreach (LeechPosition leechPosition in leechPositions) {
			if (leechPosition.occupiedBy < leastOccupied.occupiedBy) {
				leastOccupied = leechPosition;
			}
		}
		leastOccupied.occupiedBy++;
		return leastOccupied;
	}
}
