/*
 * Controls whether a symptom is hidden from the player and reveals it once it has been searched
 * long enough. HideObject moves every rendered part to layer 8, sends "hidden" to the object's
 * PlayMaker FSM and stores the visibility mode. Repeated Detecting calls raise detectionLevel; at
 * 1 DetectObject restores layer 0, raises the static OnDetected event, sends "detected", reveals
 * linked symbiotic symptoms and lowers SymptomManager's hidden count unless the symptom is
 * persistent. Once SymptomCured is called, hiding and detecting only log warnings.
 */
using System;
using UnityEngine;
using System.Linq.Expressions;
using System.Timers;
using DarkTonic.MasterAudio;
using Spine.Unity;
using Spine;

public class HiddenObject : MonoBehaviour {
    [HideInInspector]
    public float detectionLevel;

    bool isCured;

    StatusManager statusManager;
    PatientManager patientManager;
    PlayMakerFSM objectManager;
    RenderedParts renderedParts;
    SymptomManager symptomManager;

    void Awake () {
        statusManager = GetComponent<StatusManager>();
        renderedParts = GetComponent<RenderedParts>();

        // Requires a scene object named "system" carrying PatientManager and SymptomManager.
        GameObject system = GameObject.Find("system");
        patientManager = system.GetComponent<PatientManager>();
        symptomManager = system.GetComponent<SymptomManager>();
        objectManager = PlayMakerFSM.FindFsmOnGameObject(gameObject, "object-manager");
    }

    public delegate void OnDetectedEvent(GameObject p);
    /// <summary>
    /// Static, so one subscriber hears detections from every HiddenObject and receives the detected
    /// object.
    /// </summary>
    public static event OnDetectedEvent OnDetected;

	public void HideObject (string visibility) {
        if(!isCured) {
			foreach (GameObject gameObj in renderedParts.gameObjects) {
				gameObj.layer = 8;
			}
			objectManager.SendEvent("hidden");
			statusManager.visibility = visibility;
		} else {
			Debug.LogWarning("Hidden Object Warning: Trying to hide symptom that's already cured");
		}
	}

	public void DetectObject () {
		// Returning for visible symptoms keeps repeat calls from re-firing events or decrementing
		// the hidden count again.
		if(statusManager.visibility == "visible") {
			return;
		}
		if(!isCured) {
			if (OnDetected != null) OnDetected(gameObject);

			foreach (GameObject gameObj in renderedParts.gameObjects) {
				gameObj.layer = 0;
			}
			objectManager.SendEvent("detected");
			detectionLevel = 0;

			// If it has a symbiotic symptom, detect that too
			if(statusManager.ownedSymbioticSymptoms.Count != 0) {
				for(int i = 0; i < statusManager.ownedSymbioticSymptoms.Count; i++) {
					// Each symbiotic symptom must carry a HiddenObject; it is revealed through the
					// same method, with the same guards.
					statusManager.ownedSymbioticSymptoms[i].GetComponent<HiddenObject>().DetectObject();
				}
			}
			statusManager.visibility = "visible";

			if(!statusManager.isPersistent) {
				symptomManager.hiddenSymptomAmount--;
			}
		} else {
			Debug.LogWarning("Hidden Object Warning: Trying to detect symptom that's already cured. Symptom name is " + gameObject.name);
		}
	}

	public void SymptomCured () {
		isCured = true;
	}

	public void Detecting () {
        if(patientManager.patientStatus != "dead") {
			// Only "hidden" symptoms accumulate; at 60 fps each call adds about 0.167, so six
			// consecutive calls reach 1.
			if(statusManager.visibility == "hidden" && detectionLevel < 1) {
				detectionLevel += Time.deltaTime * 10;
			}
			if(detectionLevel >= 1) {
				DetectObject();
			}
		}
	}

	public void ResetDetectionLevel () {
		// Cured symptoms and a dead patient keep their current level.
		if(!isCured && patientManager.patientStatus != "dead") {
			detectionLevel = 0;
		} 
	}

}
