/*
 * Runs one leech. It spawns with a downward impulse and a spawn animation. If it touches a
 * collider tagged waxCollector while the patient is ready, it latches onto the wunder tool and
 * costs 5 wax. Attach and Detach keep the static allLeeches list, the tool's leechAmount and the
 * position's occupiedBy count in step. When a spawn or detached animation finishes, the leech is
 * destroyed, so a leech survives only if it attaches before its spawn animation ends.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Spine;

public class LeechScript : MonoBehaviour
{
	public bool isAttached = false;
	private Rigidbody2D thisRigidbody2D;
	private WunderTool wunderTool;

	//speedy animation things
	private Spine.Unity.SkeletonAnimation skelAnim;
	private Renderer rend;

	WunderTool.LeechPosition leechPosition;

	/// <summary>
	/// Attach adds to this list and Detach removes from it, so it holds only the leeches currently
	/// on the tool.
	/// </summary>
	public static List<LeechScript> allLeeches = new List<LeechScript>();


	void Start()
	{
		wunderTool = WunderTool.instance;

		rend = GetComponent<Renderer>();

		skelAnim = GetComponent<Spine.Unity.SkeletonAnimation>();

		thisRigidbody2D = GetComponent<Rigidbody2D>();
		thisRigidbody2D.AddForce (new Vector2 (Random.Range (-0.25f, 0.25f), Random.Range (-2.9f, -3.4f)), ForceMode2D.Impulse);

		skelAnim.state.Complete += AnimationCompleteListener;
		// Random.Range with ints excludes the maximum, so this picks spawn-1 or spawn-2.
		skelAnim.state.SetAnimation (0, "spawn-" + Random.Range(1, 3), false);
	}


	void OnDestroy()
	{
		skelAnim.state.Complete -= AnimationCompleteListener;
	}


	void OnTriggerEnter2D(Collider2D coll)
	{
		// The isAttached check stops a second trigger contact from attaching again and charging
		// wax twice.
		if(PatientManager.instance.patientStatus == "ready" && !isAttached && coll.tag == "waxCollector")
		{
			Attach ();
		}
	}


	void Attach()
	{
		MasterAudio.PlaySound("ghosts-leeches-hit");
		HealthManager.instance.ModifyWax(-5);
		allLeeches.Add(this);

		isAttached = true;


		//sorting layer garbage
		rend.sortingLayerName = "UI";
		rend.sortingOrder = 5001;
		gameObject.layer = 17;

		wunderTool.leechAmount++;
		thisRigidbody2D.velocity = Vector2.zero;
		thisRigidbody2D.isKinematic = true;
		// Parenting makes the leech follow the tool, and the localPosition set below is relative
		// to the tool.
		transform.SetParent (wunderTool.wundertool.transform);

		leechPosition = wunderTool.GetNewLeechPosition();

		transform.localPosition = leechPosition.position;

		skelAnim.state.SetAnimation (0, "land", true);
	}





	public void Detach()
	{
		allLeeches.Remove(this);
		wunderTool.leechAmount--;

		thisRigidbody2D.drag = 0;
		thisRigidbody2D.isKinematic = false;



		float randomX;

		// Values 51 to 99 throw the leech left, and 0 to 50 throw it right.
		if (Random.Range(0, 100) > 50) //choose a side to be thrown
			randomX = Random.Range (-1.8f, -1.2f);
		else
			randomX = Random.Range (1.2f, 1.8f);

		thisRigidbody2D.AddForce (new Vector2 (randomX, Random.Range (-2.9f, -3.4f)), ForceMode2D.Impulse);

		skelAnim.state.SetAnimation (0, "detached-" + Random.Range(1, 3), false);

		transform.SetParent(null);



		// This undoes the claim on the position recorded in Attach. Detach therefore needs a prior
		// Attach, or Find returns nothing to decrement.
		wunderTool.leechPositions.Find(p => p == leechPosition).occupiedBy--;
	}



	void AnimationCompleteListener(Spine.TrackEntry trackEntry)
	{
		// Only a finished spawn or detached animation destroys the object. Attach switches to a
		// looping land animation, so an attached leech stays.
		if (trackEntry.IsComplete) 
		{
			if (trackEntry.Animation.Name.Contains ("spawn") || trackEntry.Animation.Name.Contains ("detached")) 
			{
				Destroy(gameObject);
			}
		}
	}
}
