/*
 * Raises OnHover with "enter" when the object tagged "needleTip" enters this needle point and
 * "exit" when it leaves, once per entry because needleTipHasEntered gates both directions. While
 * isPaused is set, the tip is ignored. OnLineCollision raises "enter" with lineCollision set to
 * true.
 */
using UnityEngine;

public class NeedlePointCollision : MonoBehaviour {

	private NeedlePointManager needlePointManager;
	public bool needleTipHasEntered;
	public bool isPaused;

	public delegate void OnHoverEvent(string hoverState, GameObject go, bool lineCollision);
	public event OnHoverEvent OnHover;

    public void OnLineCollision() {
        if (OnHover != null) OnHover("enter", gameObject, true);
    }

    void OnTriggerEnter2D(Collider2D coll) {
        if (!isPaused && !needleTipHasEntered && coll.tag == "needleTip") {
            needleTipHasEntered = true;
            if(OnHover != null) OnHover("enter", gameObject, false);
        }
    }

    /// <summary>
    /// Stay repeats the Enter check, so a tip that is already inside when the point is unpaused,
    /// with its flag cleared, still registers once.
    /// </summary>
    void OnTriggerStay2D(Collider2D coll) {
        if(!isPaused && !needleTipHasEntered && coll.tag == "needleTip") {
            needleTipHasEntered = true;
            if(OnHover != null) OnHover("enter", gameObject, false);
        }
    }

    void OnTriggerExit2D(Collider2D coll) {
        if(!isPaused && needleTipHasEntered && coll.tag == "needleTip") {
            needleTipHasEntered = false;
            if(OnHover != null) OnHover("exit", gameObject, false);
        }
    }
}
