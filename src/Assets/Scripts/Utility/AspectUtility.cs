using UnityEngine;

// Letterboxes the camera on this object to the game's aspect ratio; the offsets are the bars' size in pixels.
public class AspectUtility : MonoBehaviour {

	public float wantedAspectRatio = 16f / 9f;

	public static float xOffset;
	public static float yOffset;

	void Awake() {
		SetupAspectRatio();
	}

	public void SetupAspectRatio() {
		Camera cam = GetComponent<Camera>();
		float currentAspectRatio = (float)Screen.width / Screen.height;
		if(currentAspectRatio > wantedAspectRatio) {
			float inset = 1f - wantedAspectRatio / currentAspectRatio;
			cam.rect = new Rect(inset / 2f, 0f, 1f - inset, 1f);
		} else {
			float inset = 1f - currentAspectRatio / wantedAspectRatio;
			cam.rect = new Rect(0f, inset / 2f, 1f, 1f - inset);
		}
		xOffset = Screen.width * cam.rect.x;
		yOffset = Screen.height * cam.rect.y;
	}
}
