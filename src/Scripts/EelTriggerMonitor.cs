/*
 * Forwards trigger hits to the eel: only a collider on an object named "hand-tip" counts, and its
 * hit passes this monitor's hitboxType to EelScript.TriggerEnter2D.
 */
using UnityEngine;

public class EelTriggerMonitor : MonoBehaviour {
	
	public EelScript eelScript;
	public string hitboxType; // e.g. damage, lure / determines which trigger is being used

	public string triggeredBy;
	
	string CheckValidityOfTrigger (Collider2D coll) {
		string returnValue = string.Empty;

		switch (coll.gameObject.name) {
			case "hand-tip": returnValue = "hand"; break;
		}

		return returnValue;
	}

	void OnTriggerEnter2D (Collider2D coll) {
		triggeredBy = CheckValidityOfTrigger(coll);
		if (triggeredBy != string.Empty) {
			eelScript.TriggerEnter2D(hitboxType);
		}
	}

}
