/*
 * Drives a Spine SkeletonAnimation on the same GameObject: helpers start or queue an animation on
 * a track after a delay, pick one from a pool, or clear tracks. With animationShuffler set, a
 * coroutine plays one entry of the current shuffler list at a time. The completion listener
 * registered in Start waits for that entry's track to finish, sends the list's callbackEvent to
 * the object-manager FSM, moves to the next list and clears the current name so the coroutine
 * picks again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using Spine;

public class SpineAnimationSystem : MonoBehaviour {

	/// <summary>
	/// Set in Start, so methods that use it need Start to have run; ClearAllTracks is the only one
	/// that checks it for null.
	/// </summary>
	SkeletonAnimation skelAnim;
	public bool animationShuffler;
	/// <summary>
	/// Empty means the coroutine starts a new shuffler animation at its next per-frame check.
	/// </summary>
	string currentShufflerAnimation = string.Empty;
	PlayMakerFSM objectManagerFSM;
	bool shufflerIsActive;
	int currentShufflerList;
	int currentShufflerAnimationTrack;

	[AdvancedInspector.InspectAttribute ("HasIdleShuffler")]
	public List<AnimationShufflerList> shufflerLists = new List<AnimationShufflerList>();

	[System.Serializable]
	public class AnimationShufflerList {
		public int animationShufflerTrack;
		public int secondaryTrack;
		public List<string> shufflerList = new List<string> ();
		public string secondaryAnimation = string.Empty;
		public bool secondaryDoesLoop = true;
		public string callbackEvent = string.Empty;
	}

	/// <summary>
	/// Used by the inspector attribute above shufflerLists to show that list only when
	/// animationShuffler is on.
	/// </summary>
	bool HasIdleShuffler ()
	{
		if (!animationShuffler)
			return false;

		return true;
	}

	public void StartAnimationShuffler(float delay)
	{
		StartCoroutine(AnimationShufflerRoutine (delay));
	}

	/// <summary>
	/// After the initial delay it checks once per frame; shufflerLists and the current list must be
	/// non-empty.
	/// </summary>
	IEnumerator AnimationShufflerRoutine(float delay)
	{
		yield return new WaitForSeconds (delay);

		shufflerIsActive = true;
		while (shufflerIsActive) 
		{
			if (currentShufflerAnimation == string.Empty) {

				shufflerLists[currentShufflerList].shufflerList.Shuffle();

				SetAnimation (shufflerLists[currentShufflerList].animationShufflerTrack, shufflerLists[currentShufflerList].shufflerList[0], false, 0);				
				// Remembered so the listener reacts only to completions on the track the primary
				// animation was set on.
				currentShufflerAnimationTrack = shufflerLists[currentShufflerList].animationShufflerTrack;

				if (shufflerLists[currentShufflerList].secondaryAnimation != string.Empty)
				{
					SetAnimation (shufflerLists[currentShufflerList].secondaryTrack, shufflerLists[currentShufflerList].secondaryAnimation, shufflerLists[currentShufflerList].secondaryDoesLoop, 0);
				}

				currentShufflerAnimation = shufflerLists[currentShufflerList].shufflerList[0];
			}

			yield return new WaitForEndOfFrame();
		}
	}
	
	void Start ()
	{
		skelAnim = GetComponent<SkeletonAnimation> ();
		objectManagerFSM = PlayMakerFSM.FindFsmOnGameObject (gameObject, "object-manager");

		if (animationShuffler) {
			skelAnim.state.Complete += AnimationCompleteListener;
		}
	}

	void OnDestroy ()
	{
		if (animationShuffler) {
			if (skelAnim != null)
				skelAnim.state.Complete -= AnimationCompleteListener;
		}
	}

	void AnimationCompleteListener (TrackEntry trackEntry)
	{
		// Contains lets any completed name that includes the stored one count, so a stored "idle"
		// matches "idle-blink". Completions of the secondary animation on another track fail the
		// track test.
		if (shufflerIsActive && trackEntry.Animation.Name.Contains (currentShufflerAnimation) && trackEntry.TrackIndex == currentShufflerAnimationTrack) 
		{
			if (shufflerLists[currentShufflerList].callbackEvent != string.Empty)
				objectManagerFSM.SendEvent (shufflerLists[currentShufflerList].callbackEvent);

			// Wraps around: with 3 lists, index 2 goes back to 0.
			currentShufflerList++;
			if (currentShufflerList == shufflerLists.Count)
				currentShufflerList = 0;

			currentShufflerAnimation = string.Empty;
		}
	}

	#region ANIMATION MIXING

	public void AddAnimation (int track, string animationName, bool isLoop, float delay)
	{
		StartCoroutine (AddAnimationRoutine (track, animationName, isLoop, delay));
	}

	public void SetAnimation (int track, string animationName, bool isLoop, float delay = 0f)
	{
		StartCoroutine (SetAnimationRoutine (track, animationName, isLoop, delay));
	}

	[System.Serializable]
	public class AnimationInfo {
		public int track;
		public string animationName = string.Empty;
		public bool isLooping;
		public float delay;
	}

	public List<AnimationInfoPools> randomPools = new List<AnimationInfoPools>();
	
	[System.Serializable]
	public class AnimationInfoPools {
		public List<AnimationInfo> pool = new List<AnimationInfo>();
	}
	
	/// <summary>
	/// One random value is drawn and given to every entry in the pool, so whichever entry
	/// SetRandomAnimation picks next waits that long.
	/// </summary>
	public void RandomizePoolDelay (int poolIndex, float minValue, float maxValue)
	{
		float newDelay = Random.Range(minValue, maxValue);
		foreach (AnimationInfo ai in randomPools[poolIndex].pool) {
			ai.delay = newDelay;
		}
	}

	/// <summary>
	/// Plays the entry that ends up first after Shuffle; the pool must be non-empty.
	/// </summary>
	public void SetRandomAnimation (int poolIndex)
	{
		randomPools[poolIndex].pool.Shuffle();
		StartCoroutine (SetAnimationRoutine(randomPools[poolIndex].pool[0].track, randomPools[poolIndex].pool[0].animationName, randomPools[poolIndex].pool[0].isLooping, randomPools[poolIndex].pool[0].delay));
	}
	
	public void ClearTrack (int track)
	{
		skelAnim.state.ClearTrack (track);
	}
	
	public void ClearAllTracks ()
	{
		if (skelAnim != null)
			skelAnim.state.ClearTracks ();
	}

	/// <summary>
	/// Plays anim1 once on track 0 and queues anim2 to loop as soon as it finishes.
	/// </summary>
	public void MixAnimation (string anim1, string anim2)
	{
		skelAnim.state.SetAnimation (0, anim1, false);
		skelAnim.state.AddAnimation (0, anim2, true, 0f);
	}

	/// <summary>
	/// The delay uses WaitForSeconds, so it runs in scaled game time.
	/// </summary>
	IEnumerator SetAnimationRoutine (int track, string animationName, bool isLoop, float delay) 
	{
		yield return new WaitForSeconds (delay);
		skelAnim.state.SetAnimation (track, animationName, isLoop);
	}

	IEnumerator AddAnimationRoutine (int track, string animationName, bool isLoop, float delay) 
	{
		yield return new WaitForSeconds (delay);
		skelAnim.state.AddAnimation (track, animationName, isLoop, 0f);
	}




	#endregion
}
