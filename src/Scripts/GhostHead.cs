/*
 * Handles a ghost head puzzle. Once unlocked with a parent, the chain-drop animation plays and its
 * pearls become clickable. Pressing them in the order 2,1,3,1 plays the glow and socket-unlock
 * animations and enables the socket's attachment area. JewelAttached then plays the gem placement
 * with a screen shake and keeps the jewel clone rendered with the head for two seconds. It then
 * destroys the clone and makes the head no longer pickable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Destructible2D;
using DarkTonic.MasterAudio;
using Spine.Unity;

public class GhostHead : MonoBehaviour {
	
	SkeletonAnimation skelAnim;
	PickableObject pickableObject;

	public List<Collider2D> pearlColliders = new List<Collider2D>();
	List<int> correctSequence = new List<int> {2,1,3,1};
	public AttachmentArea socketArea;

	bool sequenceIsSolved;
	int currentSequenceIndex;

	// Use this for initialization
	void Start () {
		skelAnim = GetComponent<SkeletonAnimation>();
		pickableObject = GetComponent<PickableObject>();
		skelAnim.state.SetAnimation(0,"idle-blinking",true);
	}
	
	/// <summary>
	/// Without a parent, the puzzle is marked solved at once, so pearl clicks do nothing.
	/// </summary>
	public void UnlockSymptom (bool hasParent) {
		if (hasParent) {
			skelAnim.state.SetAnimation(1,"chain-drop",false);
			foreach (Collider2D coll in pearlColliders) {
				coll.enabled = true;
			}
		} else {
			sequenceIsSolved = true;
		}
	}

	public void ClickPearl (int pearlID) {
		if (!sequenceIsSolved) {
			// A wrong pearl resets progress to the start and does not count as a new first press,
			// so pressing 2,1,1 leaves the index at 0.
			if (pearlID != correctSequence[currentSequenceIndex]) {
				currentSequenceIndex = 0;
			} else {
				currentSequenceIndex ++;
			}
			if (currentSequenceIndex == 4) {
				skelAnim.state.ClearTrack(11);
				skelAnim.state.ClearTrack(12);
				skelAnim.state.ClearTrack(13);
				skelAnim.state.SetAnimation(20,"idle-glow",true);
				skelAnim.state.SetAnimation(30,"socket-unlock",false);
				skelAnim.state.AddAnimation(30,"socket-idle",true,0f);
				sequenceIsSolved = true;
				socketArea.areaIsEnabled = true;
				MasterAudio.PlaySound("apparition-necklace-button");
				MasterAudio.PlaySound("ghosthead-socket-unlock");
			} else {
				MasterAudio.PlaySound("apparition-necklace-button");
				skelAnim.state.SetAnimation(10+pearlID,"press-"+pearlID,false);
			}
		}
	}

	/// <summary>
	/// Must be started with StartCoroutine; the glow button collider stays disabled for the
	/// two-second placement.
	/// </summary>
	public IEnumerator JewelAttached () {
		GetComponent<StatusManager>().ActivatePersistence();
		GameObject gj = GameObject.Find("ghostjewel(Clone)");
		GetComponent<RenderedParts>().renderers.Add(gj.GetComponent<Renderer>());
		HealthManager.instance.glowButtonColl.enabled = false;
		skelAnim.state.ClearTrack(20);
		skelAnim.state.ClearTrack(30);
		skelAnim.state.SetAnimation(50,"gem-placed",false);
		MasterAudio.PlaySound("ghosthead-gem-placed");
		ShakerManager.instance.Shake(1f,1.5f,1f,1f);
		yield return new WaitForSeconds(2f);
		GetComponent<RenderedParts>().renderers.Remove(gj.GetComponent<Renderer>());
		Destroy(gj);
		pickableObject.SetPickable(false);
		HealthManager.instance.glowButtonColl.enabled = true;
	}
}
