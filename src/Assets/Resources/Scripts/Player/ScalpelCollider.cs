/*
 * Runs the scalpel. A press starts a cut, and after 0.2 s slice points are found both by trigger
 * contact and by a linecast from the previous frame's position, so fast strokes do not skip
 * points. Through slicePoints, each SlicePoint reaches its manager at most once per cut. Releasing
 * the button or switching tools ends the cut and clears that list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScalpelCollider : MonoBehaviour {
    [HideInInspector]
    public bool isCutting;

    WunderTool wunderTool;
    public TrailRenderer trailRenderer;
    SlapScript slapScript;
    bool airCutSoundWait;
    public Collider2D sliceCollider;
    public Collider2D obstacleCollider;

    public List<SlicePoint> slicePoints = new List<SlicePoint>();

    /// <summary>
    /// Tip position from the previous frame. It is reset on press so the first linecast does not
    /// start from an old spot.
    /// </summary>
    Vector3 lastPos = new Vector3(0f, 0f, 0f);
    Vector3 newPos;
    bool slicingAllowed;

    [HideInInspector]
    public static ScalpelCollider instance;
    void Awake() {
        instance = this;
    }

    // Use this for initialization
    void Start () {
	    wunderTool = WunderTool.instance;
        slapScript = SlapScript.instance;
	}

    /// <summary>
    /// StopAllCoroutines runs on each press, so the delay from an earlier press cannot enable
    /// slicing early.
    /// </summary>
    IEnumerator EnableScalpelCollider() {
        yield return new WaitForSeconds(0.2f);
        slicingAllowed = true;
        sliceCollider.enabled = true;
    }

    /// <summary>
    /// Catches slice points the tip passed between frames, which a trigger could miss at high
    /// speed.
    /// </summary>
    void LinecastSlice() {
        newPos = transform.position;
        RaycastHit2D[] collTestList = Physics2D.LinecastAll(newPos, lastPos);
        foreach(RaycastHit2D collTest in collTestList) {
            if(collTest.collider.tag == "slicePoint") {
                Slice(collTest.collider);
            }
        }
        lastPos = transform.position;
    }
	
	// Update is called once per frame
	void Update () {
		if(wunderTool.toolIsActive && wunderTool.currentTool == "scalpel") {
            if(Input.GetMouseButtonDown(0) && isCutting == false) {
                slicingAllowed = false;
                sliceCollider.enabled = false;
                isCutting = true;
                lastPos = transform.position;
                trailRenderer.time = 0.5f;
                wunderTool.wundertoolSkel.state.SetAnimation(9, "scalpel-charge", false);
                StopAllCoroutines();
                StartCoroutine(EnableScalpelCollider());
                obstacleCollider.enabled = true;
                DarkTonic.MasterAudio.MasterAudio.PlaySound("scalpel-toggle");
            } else if(Input.GetMouseButtonUp(0) && isCutting == true) {
                AbortSlicing();
            } else if(isCutting == true && slicingAllowed == true) {
                LinecastSlice();

                // Resets air cut sound
                if(slapScript.mouseSpeed < 2f) {
                    airCutSoundWait = false;
                }
                if(slapScript.mouseSpeed > 50f && airCutSoundWait == false) {
                    DarkTonic.MasterAudio.MasterAudio.PlaySound("scalpel-aircut");
                    airCutSoundWait = true;
                }
            }
        } else if(isCutting == true) {
            AbortSlicing();
        }
	}

    /// <summary>
    /// Turns off both colliders and the trail, and empties slicePoints so the next cut can slice
    /// the same points again.
    /// </summary>
    public void AbortSlicing() {
        slicingAllowed = false;
        sliceCollider.enabled = false;
        DarkTonic.MasterAudio.MasterAudio.PlaySound("scalpel-toggle");
        isCutting = false;
        trailRenderer.time = 0f;
        obstacleCollider.enabled = false;
        slicePoints.Clear();
        wunderTool.wundertoolSkel.state.SetAnimation(9, "scalpel-decharge", false);
    }

    void OnTriggerEnter2D(Collider2D coll) {
        if(isCutting && coll.tag == "slicePoint") {
            Slice(coll);
        }
    }

    /// <summary>
    /// Both detection paths end here; points already hit in this cut or already sliced are skipped.
    /// </summary>
    void Slice(Collider2D coll) {
        SlicePoint sp = coll.gameObject.GetComponent<SlicePoint>();
        if(sp != null && !slicePoints.Contains(sp) && sp.isSliced == false) {
            sp.manager.SlicedOnePoint(sp.sliceID, sp);
            slicePoints.Add(sp);
        }
    }
}
