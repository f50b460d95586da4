using UnityEngine;

// A clickable hotspot: a click on its collider, while it is active and clicking is allowed,
// calls methodName on the target object (or on this object when no target is set).
public class Hyperlink : MonoBehaviour {

	public bool isActive = true;
	public GameObject target;
	public string methodName = string.Empty;

	void OnMouseDown() {
		if(isActive && methodName != string.Empty && WunderTool.instance.allowClicking) {
			(target != null ? target : gameObject).SendMessage(methodName);
		}
	}
}
