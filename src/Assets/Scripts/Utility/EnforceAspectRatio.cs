using UnityEngine;

public class EnforceAspectRatio : MonoBehaviour {

	/// <summary>
	/// Runs once, so a later window resize keeps the old viewport rect.
	/// </summary>
	void Start () {
		EnforceRatio();

	}
	
	private void EnforceRatio() {
		
		// Set the target aspect ratio you would like
		float targetaspect = 16.0f / 9.0f;
		
		// find current windows aspect ratio
		float windowaspect = (float)Screen.width / (float)Screen.height;
		
		// div means the camera is "how many times smaller on x-axis" the image would be
		float div = windowaspect / targetaspect;
		
		// Get camera and store it in variable, so we don't have to write it again every time.
		Camera camera = GetComponent<Camera>();
		
		// At 4:3, div = 1.333/1.778 = 0.75, giving height 0.75 and y 0.125, with bars above and
		// below.
		if(div < 1f) {
			
			// Modify camera rect values
			Rect tmp = camera.rect;
			tmp.width = 1f;
			tmp.height = div; // since div is < 1f it means it will make the image smaller
			tmp.x = 0f;
			tmp.y = (1f - div)/2F; // center vertically
			camera.rect = tmp;
			
		} else { 
			// We need to use different settings since the window is wider than the image now
			// So we'll use the opposite calculations
			
			float newdiv = 1f / div;
			
			// At 21:9, div ≈ 1.3125, giving width ≈ 0.762 and x ≈ 0.119. An exact 16:9 window
			// lands here with a full rect.
			Rect tmp = camera.rect;
			tmp.width = newdiv;
			tmp.height = 1f;
			tmp.x = (1f - newdiv)/2F; // center horizontally
			tmp.y = 0f;
			camera.rect = tmp;
		}

	}
	
}
