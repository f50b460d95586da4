/*
 * Tracks the obstacles overlapping the needle tip, adding each ObstacleScript once on enter and
 * removing it on exit. NeedleSystem damages them while the button is held.
 */
using UnityEngine;
using System.Collections.Generic;

public class NeedleTipCollision : MonoBehaviour {
	public List<ObstacleScript> obsList = new List<ObstacleScript>();

	void OnTriggerEnter2D(Collider2D coll) {
		if(coll.tag == "obstacle" && coll.GetComponent<ObstacleScript>() != null && !obsList.Contains(coll.GetComponent<ObstacleScript>()))
			obsList.Add(coll.GetComponent<ObstacleScript>());
	}

	void OnTriggerExit2D(Collider2D coll) {
		if(coll.tag == "obstacle" && coll.GetComponent<ObstacleScript>() != null && obsList.Contains(coll.GetComponent<ObstacleScript>()))
			obsList.Remove(coll.GetComponent<ObstacleScript>());
	}
}
