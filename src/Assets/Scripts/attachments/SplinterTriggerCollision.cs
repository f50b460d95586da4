/*
 * Sends a "triggered" event to the object's PlayMaker FSM when the object enters its assigned
 * slide trigger, and can disable that trigger afterwards. While the tool holds this object, it
 * also damages any obstacle it touches.
 */
using UnityEngine;

public class SplinterTriggerCollision : MonoBehaviour {

	public Collider2D trigger;
	private PlayMakerFSM objectManager;
	public bool deactivateCollOnTrigger = true;
	
	void Start() {
		
		objectManager = GetComponent<PlayMakerFSM>();
		
	}
	
	void OnTriggerEnter2D (Collider2D coll) {
		
		if(coll.tag == "slideTrigger" && coll == trigger) {
			
			if(deactivateCollOnTrigger) {
				coll.enabled = false;
			}
			
			objectManager.SendEvent("triggered");
			
		} else if (coll.tag == "obstacle" && WunderTool.instance.pickedObject == gameObject) {
			
			coll.gameObject.GetComponent<ObstacleScript>().DealDamage();
			
		}
		
	}
	
}
