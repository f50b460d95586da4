/*
 * Makes a scratchable nugget. While it is enabled and ScratcherManager reports scratching, a
 * scratcher collider raises NuggetScratched once with slotsToFade. The nugget then disables
 * itself, and 2.5 seconds later it freezes its body and turns off its collider.
 */
using UnityEngine;
using System.Collections;
using Spine.Unity;
using DarkTonic.MasterAudio;

[ExecuteInEditMode]
public class NuggetScript : MonoBehaviour 
{
	[HideInInspector]
	public Rigidbody2D nuggetRB;
	[HideInInspector]
	public PolygonCollider2D nuggetColl;
	[HideInInspector]
	public SkeletonUtilityBone bone;

	private bool isEnabled = false;

	public int slotsToFade = 1;
	public delegate void OnNuggetScratchedEvent(NuggetScript nuggetScript, int slotsToFade);
	public event OnNuggetScratchedEvent NuggetScratched;


	public void EnableNugget()
	{
		isEnabled = true;
	}



	public void DisableNugget()
	{
		isEnabled = false;
	}


	void OnTriggerEnter2D(Collider2D coll)
	{
		if (coll.tag != "scratcher")
			return;
		
		ScratchThatNugget ();
	}



	public void ScratchThatNugget()
	{
		// With no subscriber the nugget stays enabled, so it can still fire once a handler is
		// added.
		if (!isEnabled || NuggetScratched == null)
			return;

		if (!ScratcherManager.instance.isScratching)
			return;

		NuggetScratched (this, slotsToFade);
		// Disabling right after raising the event means each EnableNugget allows exactly one
		// scratch.
		isEnabled = false;
		StartCoroutine (NuggetScratchedRoutine ());
	}





	IEnumerator NuggetScratchedRoutine()
	{
		yield return new WaitForSeconds (2.5f);

		if (nuggetRB == null) //in case we completed things nicely and removed the nugget object
			yield break;
		
		nuggetRB.isKinematic = true;
		nuggetColl.enabled = false;
	}
}
