/*
 * Deals damage to any obstacle-tagged object entering this trigger.
 */
using UnityEngine;

public class ScalpelObstacleCollider : MonoBehaviour {
	void OnTriggerEnter2D(Collider2D coll) {
		if(coll.tag == "obstacle") {
			coll.gameObject.GetComponent<ObstacleScript>().DealDamage();
		}
	}
}
