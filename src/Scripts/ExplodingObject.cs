/*
 * Blows an object apart with Destructible2D. ExplodeObject starts a coroutine that stops if there
 * is no D2dDestructible. Otherwise it ensures a quad fracturer, raises sorting orders and waits
 * for the frame end. It then strips the interaction components, lets go of the object if the tool
 * holds it, unparents it, gives it gravity and a fading destroyer, and fractures it. OnEndSplit
 * then pushes each piece with a random impulse, and a "system" object with WunderTool must exist
 * when Start runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Destructible2D;
using DarkTonic.MasterAudio;

public class ExplodingObject : MonoBehaviour {

	WunderTool wunderTool;

	// Use this for initialization
	void Start () {
		wunderTool = GameObject.Find("system").GetComponent<WunderTool>();
	}

	public float explosionForce = 1.5f;
	public int fractureCount = 6;

    public void ExplodeObject() {
        StartCoroutine(ExplodeRoutine());
    }

    IEnumerator ExplodeRoutine() {
        if (transform.GetComponent<D2dDestructible>() == null) {
			Debug.LogWarning("Symptom Cured Error: Tried to Explode but couldn't find D2dDestructible Component");
			yield break;
		}
        D2dQuadFracturer fracturer;
        if (GetComponent<D2dQuadFracturer>() != null) {
            fracturer = GetComponent<D2dQuadFracturer>();
        } else {
            fracturer = gameObject.AddComponent<D2dQuadFracturer>();
        }
        // FractureCount is applied to an existing fracturer as well as to a newly added one.
        fracturer.FractureCount = fractureCount;
        // a quick fix that calculates the sorting layer correctly
		// set all renderers of the symptom to +250, then fracture
		// and then add an offset to scale with InteractableOrder.cs Update
        foreach (Renderer r in GetComponent<RenderedParts>().renderers) {
        	r.sortingOrder += 250;
        }
        // Pauses until the end of the current frame; the rest of the teardown and the fracture run
        // after that.
        yield return new WaitForEndOfFrame();
        
    	// Removes the plain polygon collider and enables the D2D collider. It then removes the
    	// slider joint, status manager, hidden-object and FSM components, so the object no longer
    	// acts as a symptom.
    	if (transform.GetComponent<PolygonCollider2D>() != null) {
    		Destroy(transform.GetComponent<PolygonCollider2D>());
    	}
    	if (transform.GetComponent<D2dPolygonCollider>() != null) {
    		transform.GetComponent<D2dPolygonCollider>().enabled = true;
    	}
    	if (transform.GetComponent<SliderJoint2D>() != null) {
        	Destroy(transform.GetComponent<SliderJoint2D>());
        }
        if (transform.GetComponent<StatusManager>() != null) {
        	Destroy(transform.GetComponent<StatusManager>());
        }
        if (transform.GetComponent<HiddenObject>() != null) {
        	Destroy(transform.GetComponent<HiddenObject>());
        }
        if (transform.GetComponent<PlayMakerFSM>() != null) {
        	Destroy(transform.GetComponent<PlayMakerFSM>());
        }

		// If the player's tool is holding this object, it is let go. Its constraints are cleared,
		// drag and gravity are set to 1, and it is marked neither picked nor pickable, so it
		// cannot be grabbed again.
		if (wunderTool.pickedObject == gameObject) {
			if (transform.GetComponent<SliderJoint2D>() != null) {
	        	Destroy(transform.GetComponent<SliderJoint2D>());
	        }
			PickableObject pickableObj;
	        Rigidbody2D rig;
	
	        pickableObj = wunderTool.pickedObject.GetComponent<PickableObject>();
	        rig = wunderTool.pickedObject.GetComponent<Rigidbody2D>();
			
	        rig.constraints = RigidbodyConstraints2D.None;
	        rig.drag = 1f;
	        rig.gravityScale = 1f;
	        
	        pickableObj.isPicked = false;
	        pickableObj.isPickable = false;
	        wunderTool.pickedObject = null;
	    }

        // Unparenting lets the object move on its own instead of following its former parent.
        transform.parent = null;

        Rigidbody2D rb;

        if (GetComponent<Rigidbody2D>() != null) {
            rb = GetComponent<Rigidbody2D>();
        } else {
            rb = gameObject.AddComponent<Rigidbody2D>();
        }
        rb.gravityScale = 1f;

        D2dDestroyer destroyer;

        // add destroyer component
        if (GetComponent<D2dDestroyer>()) {
            destroyer = GetComponent<D2dDestroyer>();
        } else {
            destroyer = gameObject.AddComponent<D2dDestroyer>();
        }

        // fade the bits out asap
        destroyer.Fade = true;
        destroyer.FadeDuration = 0.5f;
        destroyer.Life = 0.5f;
        destroyer.enabled = true;

        // fracture destructible if any
        if (GetComponent<D2dQuadFracturer>()) {
            GetComponent<D2dQuadFracturer>().Fracture();
        }

    }

    // called by the quadfracturer after explosion
	// add a random explosion force to all fractured object
    public void OnEndSplit(List<D2dDestructible> clones) {
        foreach (D2dDestructible clone in clones) {
        	// The float Random.Range includes both ends, so each axis gets a value in
        	// [-explosionForce, explosionForce]; with the default of 1.5, a piece may get (-1.5,
        	// 0.7). Each clone must carry a Rigidbody2D.
        	float randomX = Random.Range(-explosionForce, explosionForce);
        	float randomY = Random.Range(-explosionForce, explosionForce);
        	clone.gameObject.GetComponent<Rigidbody2D>().AddForce(new Vector2(randomX, randomY),ForceMode2D.Impulse);
        }
    }
}
