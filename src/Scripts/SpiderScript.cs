/*
 * Makes a spider jump onto the table and hop around. A static pool of four jump-point indices is
 * shared by all spiders, so each StartSpider takes a distinct point until ResetSpiderPoints
 * refills the pool. StartSpider tweens the spider along a bezier to its point over 1.5 seconds. On
 * arrival, SpiderReachedTable starts walking along the matching path animation, raises sorting and
 * lets Update trigger random jumps until SpiderCured. TestIfCurable and TestIfEyesShouldOpen both
 * depend on that arrival.
 */
using DarkTonic.MasterAudio;
using Spine.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SpiderScript : MonoBehaviour
{
	/// <summary>
	/// Shared by every spider. StartSpider reads element 0, so calling it more times than there are
	/// indices left, without ResetSpiderPoints in between, throws.
	/// </summary>
	public static List<int> availableSpiderPoints = new List<int>();

	private int index;

	private readonly List<Transform> spiderPoints = new List<Transform>();

	private readonly List<Transform> bezierPoints = new List<Transform>();

	private LTDescr lt;

	private SkeletonAnimation skelAnim;

	private float waitingForJump;

	private bool reachedTable;

	private bool isCured;

	public PlayMakerFSM objectManagerFSM;

	public SpineAnimationSystem spineAnimationSystem;

	private bool eyesAreOpen;

	public GameObject hitboxObject;

	private void Start()
	{
		this.skelAnim = base.GetComponent<SkeletonAnimation>();
		// Needs scene objects named "jump-point-1" to "jump-point-4" and "jump-bezier-1" to
		// "jump-bezier-4", in matching order.
		for (int i = 0; i < 4; i++)
		{
			this.spiderPoints.Add(GameObject.Find("jump-point-" + (i + 1)).transform);
			this.bezierPoints.Add(GameObject.Find("jump-bezier-" + (i + 1)).transform);
		}
		// Raises the spider and each symbiotic symptom by 40 sorting orders.
		base.GetComponent<Renderer>().sortingOrder += 40;
		foreach (GameObject ownedSymptom in base.GetComponent<StatusManager>().ownedSymbioticSymptoms)
		{
			foreach (Renderer renderer in ownedSymptom.GetComponent<RenderedParts>().renderers)
			{
				renderer.sortingOrder += 40;
			}
		}
	}

	public static void ResetSpiderPoints()
	{
		SpiderScript.availableSpiderPoints.Clear();
		for (int i = 0; i < 4; i++)
		{
			SpiderScript.availableSpiderPoints.Add(i);
		}
	}

	public void StartSpider()
	{
		MasterAudio.PlaySound("spider-spawn", 1f, null, 0f, null, false, false);
		this.skelAnim.state.SetAnimation(1, "spawn", false);
		SpiderScript.availableSpiderPoints.Shuffle<int>();
		this.index = SpiderScript.availableSpiderPoints[0];
		SpiderScript.availableSpiderPoints.RemoveAt(0);
		// The four points of one cubic bezier segment. The bezier marker and the start position
		// serve as the two control points, and the chosen jump point is the end.
		Vector3[] pathPoints = new Vector3[]
		{
			base.transform.position,
			this.bezierPoints[this.index].position,
			base.transform.position,
			this.spiderPoints[this.index].position
		};
		LTBezierPath ltbezierPath = new LTBezierPath(pathPoints);
		this.lt = LeanTween.move(base.gameObject, ltbezierPath, 1.5f).setOrientToPath2d(false).setEase(LeanTweenType.easeInOutQuad);
		this.lt.setOnComplete(new Action(this.SpiderReachedTable));
	}

	public void TestIfEyesShouldOpen()
	{
		// Eyes open only once, and only after the spider has landed while the FSM is in "unlock"
		// or "unlocked". SpiderReachedTable calls this too, so whichever happens last opens them.
		if (this.objectManagerFSM.ActiveStateName == "unlock" || this.objectManagerFSM.ActiveStateName == "unlocked")
		{
			if (!this.eyesAreOpen && this.reachedTable)
			{
				this.eyesAreOpen = true;
				this.spineAnimationSystem.SetAnimation(0, "open-eyes", false, 0f);
				this.spineAnimationSystem.AddAnimation(0, "blinking", true, 0f);
			}
		}
	}

	private void SpiderReachedTable()
	{
		base.GetComponent<AmbientSoundManager>().StartAmbient(0f);
		this.skelAnim.state.SetAnimation(2, "walking", true);
		// Path animation numbers start at 1, so index 0 plays "path-1", matching "jump-point-1".
		this.skelAnim.state.SetAnimation(3, "path-" + (this.index + 1), true);
		// A random speed between 0.95 and 1.05 keeps several spiders out of step.
		this.skelAnim.timeScale = UnityEngine.Random.Range(0.95f, 1.05f);
		this.waitingForJump = UnityEngine.Random.Range(1.5f, 4f);
		this.reachedTable = true;
		this.TestIfEyesShouldOpen();
		// A further 250 on top of the 40 added in Start, for 290 in all.
		base.GetComponent<Renderer>().sortingOrder += 250;
		foreach (GameObject ownedSymptom in base.GetComponent<StatusManager>().ownedSymbioticSymptoms)
		{
			foreach (Renderer renderer in ownedSymptom.GetComponent<RenderedParts>().renderers)
			{
				renderer.sortingOrder += 250;
			}
		}
	}

	public bool TestIfCurable()
	{
		return this.reachedTable;
	}

	public void SpiderCured()
	{
		base.GetComponent<AmbientSoundManager>().StopAmbient();
		this.isCured = true;
		List<Collider2D> hitboxColliders = this.hitboxObject.GetComponents<Collider2D>().ToList<Collider2D>();
		// Only the first Collider2D on the hitbox object is disabled.
		hitboxColliders[0].enabled = false;
	}

	private void Update()
	{
		// Counts down a random 1.5 to 4 second wait. Each time it runs out, one jump plays and
		// walking is queued after it, until the spider is cured.
		if (!this.isCured && this.reachedTable)
		{
			this.waitingForJump -= Time.deltaTime;
			if (this.waitingForJump <= 0f)
			{
				this.waitingForJump = 0f;
				MasterAudio.PlaySound("spider-jumping", 1f, null, 0f, null, false, false);
				this.skelAnim.state.SetAnimation(2, "jump", false);
				this.skelAnim.state.AddAnimation(2, "walking", true, 0f);
				this.waitingForJump = UnityEngine.Random.Range(1.5f, 4f);
			}
		}
	}
}
