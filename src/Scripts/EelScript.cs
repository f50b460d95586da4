/*
 * Drives an eel symptom on a Spine skeleton. StartEel locks the ornament symptoms and plays the
 * start animation, which hands over to a looping idle. EelBite plays the bite and unlocks the
 * symptoms, and the bite's completion locks them again. A hit on the damage hitbox costs 10 wax
 * once per bite cycle. EelCured stops both the damage and the completion handling.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using Spine.Unity;

public class EelScript : MonoBehaviour {

	private StatusManager statusManager;
	public GameObject headBone;
	public Collider2D lureCollider;
	private SkeletonAnimation skelAnim;

	float animTime;
	bool playerWasBitten;
	bool eelIsCured;

	// Use this for initialization
	void Start () {
		statusManager = GetComponent<StatusManager>();
		skelAnim = GetComponent<SkeletonAnimation>();
		// Unsubscribed in OnDestroy so the Spine state stops calling this component once it is
		// destroyed.
		skelAnim.state.Complete += AnimationCompleteListener;
	}

	void OnDestroy() {
		skelAnim.state.Complete -= AnimationCompleteListener;
	}
	
	public void TriggerEnter2D (string hitboxType) {
		if (!eelIsCured) {
			if (!playerWasBitten) {
				if (hitboxType == "damage") {
					HealthManager.instance.ModifyWax(-10f);
					playerWasBitten = true;
				}
			}
		}
	}

	public void EelBite () {
		MasterAudio.PlaySound("eel-attack");
		skelAnim.state.SetAnimation(1,"bite",false);
		statusManager.UnlockOrnamentSymptoms();
	}

	public void StartEel () {
		statusManager.LockOrnamentSymptoms();
		MasterAudio.PlaySound("eel-start");
		skelAnim.state.SetAnimation(0,"start",false);
	}

	public void LockEel () {
		statusManager.LockOrnamentSymptoms();
	}

	public void EelCured () {
		MasterAudio.PlaySound("eel-cured");
		eelIsCured = true;
	}

	void AnimationCompleteListener (Spine.TrackEntry trackEntry) {
		if (!eelIsCured) {
			if (trackEntry.IsComplete) {
				string animationName = trackEntry.Animation.Name;
				if (animationName == "bite") {
					// Re-arms the damage so the next bite can hurt again.
					playerWasBitten = false;
					statusManager.LockOrnamentSymptoms();
				} else if (animationName == "start") {
					skelAnim.state.SetAnimation(0,"idle",true);
				}
				lureCollider.enabled = true;				
			}
		}
	}
}
