/*
 * Runs a wax pickup's life through Spine animations. Start plays a random setup animation on track
 * 0 and loops "idle" on track 1. When setup completes, the pickup becomes collectable and plays
 * pathAnimation at a random speed. Touching a "waxCollector" trigger collects it once:
 * HealthManager receives the amount and "cured" plays. Completing a path or "cured" destroys the
 * parent object. Spine events move the renderer between sorting layers.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

public class WaxBehaviour : MonoBehaviour {

	HealthManager healthManager;

	bool isActive;
	/// <summary>
	/// Amount passed to HealthManager.CollectWax on collection.
	/// </summary>
	float waxAmount = 5;

	public SkeletonAnimation skelAnim;
	public Transform collectParticle;
	public Renderer rend;
	public string pathAnimation;

	void Start () {
		healthManager = HealthManager.instance;

		// The integer Random.Range excludes its upper bound, so this picks "setup-1", "setup-2" or
		// "setup-3".
		skelAnim.state.SetAnimation (0, "setup-" + Random.Range (1, 4), false);
		skelAnim.state.SetAnimation (1, "idle", true);

		skelAnim.state.Complete += AnimationCompleteListener;
		skelAnim.state.Event += AnimationEventListener;
	}

	void OnDestroy () {
		skelAnim.state.Complete -= AnimationCompleteListener;
		skelAnim.state.Event -= AnimationEventListener;
	}

	void OnTriggerEnter2D (Collider2D coll) {
		// isActive is false until setup completes and is cleared by Collect, so Enter and Stay
		// together collect at most once.
		if (isActive) {
			if (coll.tag == "waxCollector") {
				Collect ();
			}
		}
	}

	void OnTriggerStay2D (Collider2D coll) {
		if (isActive) {
			if (coll.tag == "waxCollector") {
				Collect ();
			}
		}
	}

	void Collect () {
		isActive = false;
		// The particle is parented to this transform, so destroying the parent object also removes
		// it.
		Instantiate (collectParticle, transform.position, Quaternion.identity, transform);
		healthManager.CollectWax (gameObject, waxAmount);
		skelAnim.state.SetAnimation (0, "cured", false);
	}

	void AnimationEventListener (Spine.TrackEntry trackEntry, Spine.Event e) {
		if (e.ToString () == "set-normal") {
			rend.sortingLayerName = "patients-front";
			rend.sortingOrder = 50;
		} else if (e.ToString () == "set-behind-oven") {
			rend.sortingLayerName = "patients-front";
			rend.sortingOrder = 0;
		} else if (e.ToString () == "set-inside-oven-chimney") {
			rend.sortingLayerName = "patients-front";
			rend.sortingOrder = 12;
		} else if (e.ToString () == "set-behind-stein") {
			rend.sortingLayerName = "background";
			rend.sortingOrder = 0;
		} else if (e.ToString () == "set-behind-window") {
			rend.sortingLayerName = "background";
			rend.sortingOrder = -23;
		}
	}

	void AnimationCompleteListener (Spine.TrackEntry trackEntry) {
		if (trackEntry.IsComplete) {
			string anim = trackEntry.Animation.Name;
			// Contains matches any numbered setup animation. The path animation then runs at 0.75
			// to 1 times normal speed.
			if (anim.Contains ("setup")) {
				isActive = true;
				TrackEntry newTrackEntry = skelAnim.state.SetAnimation (0, pathAnimation, false);
				newTrackEntry.TimeScale = Random.Range (.75f, 1);
			} else if (anim.Contains ("path")) {
				// Destroys the parent, so this object must have a parent transform.
				Destroy (transform.parent.gameObject);
			} else if (anim == ("cured")) {
				Destroy (transform.parent.gameObject);
			}
		}
	}
}
