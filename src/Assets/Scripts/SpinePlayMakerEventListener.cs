/*
 * Relays Spine animation events and completions from other skeletons to the PlayMakerFSM on this
 * object. Callers register a skeleton with SpineEventListener or SpineCompleteListener. Each
 * skeleton is subscribed at most once per list, and OnDestroy unsubscribes every skeleton stored
 * in either list.
 */
using UnityEngine;
using Spine;
using System.Collections.Generic;
using Spine.Unity;
using HutongGames.PlayMaker;


public class SpinePlayMakerEventListener : MonoBehaviour {
	
	PlayMakerFSM fsm;
	/// <summary>
	/// Names only accumulate. Every name registered so far applies to every subscribed skeleton.
	/// </summary>
	List <string> eventsToListenTo = new List <string>();
	/// <summary>
	/// Holds one name at a time. A new SpineCompleteListener call replaces it for all skeletons
	/// already subscribed.
	/// </summary>
	string completeEventToListenTo;
	public bool sendGenericCompleteEvent;

	readonly List <SkeletonAnimation> skelAnimEventListeningList = new List <SkeletonAnimation>();
	readonly List <SkeletonAnimation> skelAnimCompleteListeningList = new List <SkeletonAnimation>();

	void Awake () {
		fsm = GetComponent <PlayMakerFSM> ();
	}

	public void SpineEventListener (GameObject spineObject, string spineEvent) {
		eventsToListenTo.Add (spineEvent);
		SkeletonAnimation skelAnim = spineObject.GetComponent <SkeletonAnimation> ();
		if (!skelAnimEventListeningList.Contains (skelAnim)) {
			skelAnimEventListeningList.Add (skelAnim);
			skelAnim.state.Event += AnimationEventListener;
		}
	}

	public void SpineCompleteListener (GameObject spineObject, string anim) {
		completeEventToListenTo = anim;
		SkeletonAnimation skelAnim = spineObject.GetComponent <SkeletonAnimation> ();
		if (!skelAnimCompleteListeningList.Contains (skelAnim)) {
			skelAnimCompleteListeningList.Add (skelAnim);
			skelAnim.state.Complete += AnimationCompleteListener;
		}
	}

	void AnimationEventListener (Spine.TrackEntry trackEntry, Spine.Event e) {
		foreach (string eventName in eventsToListenTo) {
			// Matching is by substring, so a name "hit" also fires for an event "hit-big", and one
			// event can send several FSM events.
			if (e.ToString ().Contains (eventName)) {
				fsm.SendEvent (eventName);
			}
		}

	}

	void AnimationCompleteListener (Spine.TrackEntry trackEntry) {
		// Only complete passes are relayed. The animation name is also matched by substring.
		if (trackEntry.IsComplete) {
			if (trackEntry.Animation.Name.Contains (completeEventToListenTo)) {
				// When set, the FSM receives "anim-complete" instead of the animation name.
				if (sendGenericCompleteEvent) {
					fsm.SendEvent ("anim-complete");
				} else {
					fsm.SendEvent (completeEventToListenTo);
				}
			}
		}

	}

	void OnDestroy () {
		foreach (SkeletonAnimation skelAnim in skelAnimEventListeningList) {
			skelAnim.state.Event -= AnimationEventListener;
		}

		foreach (SkeletonAnimation skelAnim in skelAnimCompleteListeningList) {
			skelAnim.state.Complete -= AnimationCompleteListener;
		}
	}
}
