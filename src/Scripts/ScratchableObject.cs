/*
 * Coordinates the scratching of a symptom. Start finds the FSM, subscribes to each nugget's
 * NuggetScratched event and swaps each obstacle placeholder for its spawned prefab.
 * EnableScratchable passes scratchThreshold to every scratchable FSM and sends it "init". Each
 * finished scratchable reports through ScratchableScratched. When none are left, the obstacles are
 * cured, the FSM gets "scratched" and the remaining nuggets are scratched.
 */
using Spine.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScratchableObject : MonoBehaviour
{
	public List<NuggetScript> nuggets = new List<NuggetScript>();

	public List<PlayMakerFSM> scratchables = new List<PlayMakerFSM>();

	public List<PrefabPlaceholder> obstaclePlaceholders = new List<PrefabPlaceholder>();

	public float scratchThreshold = 0.028f;

	private PlayMakerFSM objectManager;

	[HideInInspector]
	private List<GameObject> obstacles = new List<GameObject>();

	private SpineSlotFader slotFader;

	private void Start()
	{
		this.objectManager = PlayMakerFSM.FindFsmOnGameObject(base.gameObject, "object-manager");
		if (this.nuggets.Count > 0)
		{
			// Fetched only when nuggets exist, since only the nugget listener uses it.
			this.slotFader = base.GetComponent<SpineSlotFader>();
		}
		foreach (NuggetScript nuggetScript in this.nuggets)
		{
			nuggetScript.NuggetScratched += new NuggetScript.OnNuggetScratchedEvent(this.OnNuggetScratchedEventListener);
		}
		for (int i = 0; i < this.obstaclePlaceholders.Count; i++)
		{
			this.obstacles.Add(this.obstaclePlaceholders[i].spawnedPrefab);
			// The spawned prefab is kept and the placeholder object is destroyed.
			UnityEngine.Object.Destroy(this.obstaclePlaceholders[i].gameObject);
		}
	}

	public void EnableScratchable()
	{
		foreach (NuggetScript nuggetScript in this.nuggets)
		{
			nuggetScript.EnableNugget();
		}
		foreach (PlayMakerFSM playMakerFSM in this.scratchables)
		{
			playMakerFSM.FsmVariables.GetFsmFloat("scratchThreshold").Value = this.scratchThreshold;
			playMakerFSM.SendEvent("init");
		}
	}

	public void DisableScratchable()
	{
		foreach (NuggetScript nuggetScript in this.nuggets)
		{
			nuggetScript.DisableNugget();
		}
		foreach (PlayMakerFSM playMakerFSM in this.scratchables)
		{
			// No scratchable receives "disable" while this object sits on layer 8.
			if (base.gameObject.layer != 8)
			{
				playMakerFSM.SendEvent("disable");
			}
		}
	}

	public void ScratchableScratched(PlayMakerFSM scratchableFSM)
	{
		// Removing the piece here keeps later sorting changes on RenderedParts, such as
		// BringToFront, from touching it.
		base.GetComponent<RenderedParts>().gameObjects.Remove(scratchableFSM.gameObject);
		base.GetComponent<RenderedParts>().renderers.Remove(scratchableFSM.GetComponent<Renderer>());
		this.scratchables.Remove(scratchableFSM);
		this.TestIfCured();
	}

	private void TestIfCured()
	{
		if (this.scratchables.Count == 0)
		{
			for (int i = 0; i < this.obstacles.Count; i++)
			{
				this.obstacles[i].GetComponent<ObstacleScript>().CureObstacle();
			}
			this.objectManager.SendEvent("scratched");
			for (int j = 0; j < this.nuggets.Count; j++)
			{
				this.nuggets[j].ScratchThatNugget();
			}
		}
	}

	/// <summary>
	/// Unsubscribes first, so each nugget is handled once. The bone is switched to Override so it
	/// follows the nugget's transform. The nugget then gets a random impulse of up to 2.5 on each
	/// axis. With slotsToFade 2, slots named after the nugget plus "-1" and "-2" fade out over 1.5
	/// seconds.
	/// </summary>
	private void OnNuggetScratchedEventListener(NuggetScript nugget, int slotsToFade)
	{
		nugget.NuggetScratched -= new NuggetScript.OnNuggetScratchedEvent(this.OnNuggetScratchedEventListener);
		nugget.bone.mode = SkeletonUtilityBone.Mode.Override;
		nugget.nuggetRB.isKinematic = false;
		nugget.nuggetRB.AddForce(new Vector2(UnityEngine.Random.Range(-2.5f, 2.5f), UnityEngine.Random.Range(-2.5f, 2.5f)), ForceMode2D.Impulse);
		for (int i = 0; i < slotsToFade; i++)
		{
			this.slotFader.FadeOut(1.5f, 0f, nugget.gameObject.name + "-" + (i + 1));
		}
	}
}
