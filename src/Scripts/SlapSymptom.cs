/*
 * Listens for SlapScript's charged event. When it fires, plays a charge animation and queues a
 * looping idle on slapAnimTrack. It can also copy its collider's enabled state into isActive every
 * frame. It unsubscribes in OnDestroy.
 */
using Spine.Unity;
using UnityEngine;

public class SlapSymptom : MonoBehaviour
{
	public PlayMakerFSM objectManager;

	public SkeletonAnimation skelAnim;

	public bool isActive = true;

	public int slapAnimTrack = 5;

	public bool doNotAnimateOnSlap;

	public bool connectToHitbox;

	private Collider2D hitbox;

	public string onSlapperChargedAnimation;

	public string onSlapperChargedIdleAnimation;

	public string onSlapperDechargedAnimation;

	private SkeletonAnimation ownSkelAnim;

	private void Start()
	{
		this.ownSkelAnim = base.GetComponent<SkeletonAnimation>();
		SlapScript.instance.OnSlapperCharged += new SlapScript.OnSlapperChargedEvent(this.OnSlapperChargedListener);
	}

	private void Update()
	{
		// Only when connectToHitbox is set and a Collider2D exists. The first one found is cached
		// and its enabled state copied into isActive each frame.
		if (!this.connectToHitbox)
		{
			return;
		}
		if (base.GetComponent<Collider2D>() == null)
		{
			return;
		}
		if (this.hitbox == null)
		{
			this.hitbox = base.GetComponent<Collider2D>();
		}
		this.isActive = this.hitbox.enabled;
	}

	private void OnSlapperChargedListener()
	{
		// Both animation names must be set. The idle is queued to loop on the same track with a
		// delay argument of 0.5.
		if (this.ownSkelAnim != null && this.onSlapperChargedAnimation != string.Empty && this.onSlapperChargedIdleAnimation != string.Empty)
		{
			this.ownSkelAnim.state.SetAnimation(this.slapAnimTrack, this.onSlapperChargedAnimation, false);
			this.ownSkelAnim.state.AddAnimation(this.slapAnimTrack, this.onSlapperChargedIdleAnimation, true, 0.5f);
		}
	}

	private void OnDestroy()
	{
		SlapScript.instance.OnSlapperCharged -= new SlapScript.OnSlapperChargedEvent(this.OnSlapperChargedListener);
	}
}
