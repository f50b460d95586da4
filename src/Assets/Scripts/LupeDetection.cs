/*
 * Runs the magnifier ("lupe") tool's detection. Trigger callbacks keep a list of hidden objects
 * under the tool. While WunderTool is active with "lupe" selected, Update calls Detecting on each
 * listed object every frame. It also drives a looping sound whose volume follows the highest
 * detection level. The static HiddenObject.OnDetected event triggers a use animation, a particle
 * burst and a sound. Independently, a mask material's _MaskAlpha fades in the direction set by
 * FadeLupeMask. Start reads WunderTool.instance, so that singleton must already be assigned.
 */
using UnityEngine;
using Spine;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;

public class LupeDetection : MonoBehaviour {

	/// <summary>
	/// Set in Awake; if several instances exist, the one whose Awake runs last is kept.
	/// </summary>
	[HideInInspector]
	public static LupeDetection instance;

	void Awake () {
		instance = this;
	}

	public List <HiddenObject> hiddenObjects = new List <HiddenObject>();
	bool animationDetecting;
	SkeletonAnimation wundertoolSkel;
	public GameObject ghostlyParticleEffect;
	public ParticlePlayground.PlaygroundParticlesC lupeParticles;
	WunderTool wunderTool;

	string lupeMaskFadeDirection = string.Empty;
	float fadeValue;
	public Material lupeMaskMaterial;

	void Start () {
		wunderTool = WunderTool.instance;
		wundertoolSkel = wunderTool.wundertoolSkel;
	}

	void Update () {
		if (wunderTool.toolIsActive && wunderTool.currentTool == "lupe") {
			// Drops entries that were destroyed or are no longer "hidden". The i-- after RemoveAt
			// stops the element that shifts into slot i from being skipped.
			for (int i = 0; i < hiddenObjects.Count; i++) {
				if (hiddenObjects [i] != null) {
					if (hiddenObjects [i].gameObject.GetComponent <StatusManager> ().visibility == "hidden") {
						hiddenObjects [i].Detecting ();
					} else {
						hiddenObjects.RemoveAt (i);
						i--;
					}
				} else {
					hiddenObjects.RemoveAt (i);
					i--;
				}
			}

			// The flag makes the loop sound start once per activation and stop once when the tool
			// is put away.
			if (animationDetecting == false) {
				animationDetecting = true;
				DarkTonic.MasterAudio.MasterAudio.PlaySound ("lupe-detectingloop");
			}
			// Volume is 0.15 plus 1.5 times the highest level, so a level of 0.3 gives 0.6. The
			// list was just cleaned, so the scan sees no null entries.
			DarkTonic.MasterAudio.MasterAudio.SetGroupVolume ("lupe-detectingloop", 0.15f + (GetHighestDetectionLevel () * 1.5f));
		} else {
			if (animationDetecting == true) {
				animationDetecting = false;
				DarkTonic.MasterAudio.MasterAudio.StopAllOfSound ("lupe-detectingloop");
			}
		}

		// Runs whether or not the tool is active. At 2.5 per second a full fade takes 0.4 s.
		// Clearing the direction at either end stops further writes.
		if (lupeMaskFadeDirection != string.Empty) {
			if (lupeMaskFadeDirection == "in") {
				fadeValue += Time.deltaTime * 2.5f;
				if (fadeValue >= 1) {
					fadeValue = 1;
					lupeMaskFadeDirection = string.Empty;
				}
				lupeMaskMaterial.SetFloat ("_MaskAlpha", fadeValue);
			}

			if (lupeMaskFadeDirection == "out") {
				fadeValue -= Time.deltaTime * 2.5f;
				if (fadeValue <= 0) {
					fadeValue = 0;
					lupeMaskFadeDirection = string.Empty;
				}
				lupeMaskMaterial.SetFloat ("_MaskAlpha", fadeValue);
			}
		}
	}

	void OnEnable () {
		HiddenObject.OnDetected += OnDetectedListener;
	}

	void OnDisable () {
		HiddenObject.OnDetected -= OnDetectedListener;
	}

	/// <summary>
	/// Objects flagged doAutodetect raise the event without the animation, particles or sound.
	/// </summary>
	void OnDetectedListener (GameObject detectedObject) {
		if (wunderTool.toolIsActive) {
			if (wunderTool.currentTool == "lupe") {
				if (detectedObject.GetComponent<StatusManager> ().doAutodetect == false) {
					wundertoolSkel.state.SetAnimation (10, "use-lupe", false);
					Instantiate (ghostlyParticleEffect, transform.position, Quaternion.identity);
					DarkTonic.MasterAudio.MasterAudio.PlaySound ("lupe-detected-fast");
				}
			}	
		}
	}

	/// <summary>
	/// Starts at 0, so an empty list returns 0 and no level below 0 can win.
	/// </summary>
	float GetHighestDetectionLevel () {
		float highestDetectionLevel = 0;
		foreach (HiddenObject hiddenObject in hiddenObjects) {
			if (hiddenObject.detectionLevel > highestDetectionLevel) {
				highestDetectionLevel = hiddenObject.detectionLevel;
			}
		}

		return highestDetectionLevel;
	}

	/// <summary>
	/// Only "in" and "out" move the fade value.
	/// </summary>
	public void FadeLupeMask (string direction) {
		lupeMaskFadeDirection = direction;
	}

	/// <summary>
	/// Must be started with StartCoroutine. It emits at rate 1 for one second, then sets emission
	/// back to 0.
	/// </summary>
	public IEnumerator ActivateLupeParticles () {
		lupeParticles.emissionRate = 1;
		yield return new WaitForSeconds (1);
		lupeParticles.emissionRate = 0;
	}

	/// <summary>
	/// Only hidden objects with no symbiotic owner are tracked. Contains prevents duplicates while
	/// the trigger overlap lasts.
	/// </summary>
	void OnTriggerStay2D (Collider2D coll) {
		if (wunderTool.toolIsActive) {
			if (wunderTool.currentTool == "lupe") {
				DetectionCollider dt = coll.gameObject.GetComponent <DetectionCollider> ();
				if (dt != null) {
					if (dt.statusManager.hasSymbioticOwner == null) {
						if (dt.statusManager.visibility == "hidden") {
							if (!hiddenObjects.Contains (dt.hiddenObject)) {
								hiddenObjects.Add (dt.hiddenObject);
							}
						}
					}
				}
			}
		}

	}

	/// <summary>
	/// Resets the object's detection level before forgetting it. Exits that happen while the tool
	/// is inactive leave the list unchanged.
	/// </summary>
	void OnTriggerExit2D (Collider2D coll) {
		if (wunderTool.toolIsActive) {
			if (wunderTool.currentTool == "lupe") {
				DetectionCollider dt = coll.gameObject.GetComponent <DetectionCollider> ();
				if (dt != null) {
					if (hiddenObjects.Contains (dt.hiddenObject)) {
						dt.hiddenObject.ResetDetectionLevel ();
						hiddenObjects.Remove (dt.hiddenObject);
					}
				}
			}
		}
	}
}
