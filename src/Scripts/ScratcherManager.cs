using UnityEngine;

// The tool scratches while the button is held and nothing is carried; the collider tagged "scratcher" is where it scratches.
public class ScratcherManager : MonoBehaviour {

	[HideInInspector]
	public static ScratcherManager instance;

	[HideInInspector]
	public bool isScratching;

	void Awake() {
		instance = this;
	}

	void Update() {
		WunderTool wunderTool = WunderTool.instance;
		isScratching = wunderTool.toolIsActive && wunderTool.pickedObject == null && Input.GetMouseButton(0);
	}
}
