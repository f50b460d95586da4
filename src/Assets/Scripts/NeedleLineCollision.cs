/*
 * Forwards 2D trigger hits from a needle line to the needle logic.
 */
using UnityEngine;
using Destructible2D;

public class NeedleLineCollision : MonoBehaviour {

	NeedleSystem needleSystem;

	void Awake () {
		// Requires a GameObject named "needle-system" with a NeedleSystem component.
		needleSystem = GameObject.Find ("needle-system").GetComponent<NeedleSystem>();
	}

	void OnTriggerEnter2D (Collider2D coll) {
		if (coll.tag == "obstacle") {
			needleSystem.NeedleLineCollision(coll.gameObject.GetComponent <ObstacleScript>());
			// Disabling this collider means only the first obstacle touched is reported.
			GetComponent <Collider2D> ().enabled = false;
		}
		if (coll.tag == "needlePoint") {
			// Needle points are notified on every hit, since this branch does not disable the
			// collider.
			coll.gameObject.GetComponent<NeedlePointCollision>().OnLineCollision();
		}
	}
}
