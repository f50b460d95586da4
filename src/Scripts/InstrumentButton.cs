/*
 * One note button of an instrument: activation toggles both its own flag and its Hyperlink, and
 * clicks reach InstrumentManager only while active. PlayButton plays a button animation on track
 * 60 plus buttonID, so each button animates on its own track without cutting off the others.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using Spine;
using Spine.Unity;

public class InstrumentButton : MonoBehaviour {
	public bool isActive;
	public int buttonID;
	public InstrumentManager instrumentManager;
	public string pressedGlowingAnimation = "pressed";

	public void ActivateButton () {
		isActive = true;
		GetComponent<Hyperlink>().isActive = true;
	}

	public void DeactivateButton () {
		isActive = false;
		GetComponent<Hyperlink>().isActive = false;
	}

	public void ClickOnButton () {
		if(isActive) {
			instrumentManager.PlayButton(buttonID, isActive);
		}
	}

	public void PlayButton (string mode) {
		switch(mode) {
			case "on":
				// Example: buttonID 2 with mode "on" plays "glowing-on-2" on track 62; unknown
				// modes do nothing.
				instrumentManager.instrumentSkel.state.SetAnimation(60 + buttonID, "glowing-on-" + buttonID, false);
				break;
			case "off":
				instrumentManager.instrumentSkel.state.SetAnimation(60 + buttonID, "glowing-off-" + buttonID, false);
				break;
			case "pressed":
				instrumentManager.instrumentSkel.state.SetAnimation(60 + buttonID, "pressed-" + buttonID, false);
				break;
			case "pressed-glowing":
				instrumentManager.instrumentSkel.state.SetAnimation(60 + buttonID, pressedGlowingAnimation + "-" + buttonID, false);
				break;
		}
	}
}
