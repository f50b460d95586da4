/*
 * Lets the player pick up, pin, attach and feed an object. Awake resolves the collider (the
 * object's own or a proxy's) and the pick point. Start caches the singleton managers, the
 * "object-manager" PlayMaker FSM and the object's name without its clone suffix. SetPickable and
 * SetUnpickable switch the hyperlink, collider and physics, and BringToFront raises render sorting
 * for the object and its symbiotic symptoms. While the FSM is in its "picked" state, the trigger
 * callbacks record a usable attachment area in attachmentArea, which ProxyAttacher writes instead
 * when one is assigned. ObjectEaten drops the object from the tool and checks it against the
 * active recipe.
 */
using AdvancedInspector;
using DarkTonic.MasterAudio;
using ParticlePlayground;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PickableObject : MonoBehaviour
{
	/// <summary>
	/// Chooses when BringToFront runs. AtSpawn runs it through WaitAndBringToForeground and
	/// WhenSetPickable runs it at the end of SetPickableRoutine. The other two values are not acted
	/// on in this class.
	/// </summary>
	public PickableObject.BringToFrontModeEnum bringToFrontMode;

	/// <summary>
	/// Seconds WaitAndBringToForeground waits; the inspector shows it only while HasBTFModeAtSpawn
	/// returns true.
	/// </summary>
	[Inspect("HasBTFModeAtSpawn")]
	public float bringToFrontAtSpawnTiming = 2f;

	public float wigglePower;

	/// <summary>
	/// Awake falls back to this object's own transform when this is left empty.
	/// </summary>
	public Transform pickPoint;

	public bool unparentWhenPicked = true;

	public ParticlePlayground.PlaygroundParticlesC particlesToDisable;

	/// <summary>
	/// When set, this object's own trigger callbacks skip attachment detection, because
	/// SetAttachmentArea and OnTriggerExit2D require it to be null.
	/// </summary>
	public ProxyAttacher useProxyAttacher;

	public string customAttachmentSound = string.Empty;

	public string customPickSound = string.Empty;

	/// <summary>
	/// Start copies each areaName into attachmentAreaStrings at the same index. An entry named
	/// "oven" is what allows oven areas in SetAttachmentArea.
	/// </summary>
	public List<PickableObject.WantedAttachmentArea> attachmentAreas = new List<PickableObject.WantedAttachmentArea>();

	public int ashValue = 1;

	public PickableObject.ObjectSize objectSize = PickableObject.ObjectSize.Medium;

	[HideInInspector]
	public bool isPickable;

	[HideInInspector]
	public bool isPicked;

	[HideInInspector]
	public bool isAttached;

	/// <summary>
	/// The area this object may attach to. Trigger callbacks set it and exit clears it, and while
	/// it is non-null no other area is picked up.
	/// </summary>
	[HideInInspector]
	public GameObject attachmentArea;

	[HideInInspector]
	public string objectName;

	[HideInInspector]
	public bool particlesDisabled;

	[HideInInspector]
	public bool isInForeground;

	/// <summary>
	/// BringToFront subtracts this from every sorting order and then resets it to 0.
	/// </summary>
	[HideInInspector]
	public int currentSortingOrderOffset;

	[HideInInspector]
	public GameObject originObject;

	[HideInInspector]
	public PlayMakerFSM objectManagerFSM;

	[HideInInspector]
	public List<string> attachmentAreaStrings = new List<string>();

	public Hyperlink hyperlink;

	public bool isAttachable = true;

	/// <summary>
	/// Fetched in Start and used by SetPickableRoutine and SetUnpickable.
	/// </summary>
	private Rigidbody2D r;

	public float rotationSpeed = 250f;

	public GameObject useProxyCollider;

	[HideInInspector]
	public Collider2D col;

	/// <summary>
	/// PlayRespawnAnimation does nothing while this is empty.
	/// </summary>
	public string respawnAnimation = string.Empty;

	private WunderTool wunderTool;

	private GameObject eatingParticles;

	private BlockManager blockManager;

	private HealthManager healthManager;

	private StatusManager statusManager;

	[HideInInspector]
	public RenderedParts renderedParts;

	/// <summary>
	/// Compared with PatientManager's current act and position in TestIfRightQuestItem.
	/// </summary>
	public int correctQuestAct;

	public int correctQuestPos;

	private bool HasBTFModeAtSpawn()
	{
		return this.bringToFrontMode == PickableObject.BringToFrontModeEnum.AtSpawn;
	}

	private void Awake()
	{
		this.statusManager = base.GetComponent<StatusManager>();
		this.renderedParts = base.GetComponent<RenderedParts>();
		if (this.useProxyCollider == null)
		{
			this.col = base.GetComponent<Collider2D>();
		}
		else
		{
			this.col = this.useProxyCollider.GetComponent<Collider2D>();
		}
		// The proxy's collider may not be found yet, so SetDelayedCollider tries again at the end
		// of the frame if col is still null.
		if (this.useProxyCollider != null)
		{
			base.StartCoroutine(this.SetDelayedCollider());
		}
		if (this.pickPoint == null)
		{
			this.pickPoint = base.transform;
		}
	}

	private void Start()
	{
		this.r = base.GetComponent<Rigidbody2D>();
		this.blockManager = BlockManager.instance;
		this.wunderTool = WunderTool.instance;
		this.healthManager = HealthManager.instance;
		// May come back null, which is why both trigger-enter and trigger-stay check
		// objectManagerFSM before reading its state.
		this.objectManagerFSM = PlayMakerFSM.FindFsmOnGameObject(base.gameObject, "object-manager");
		for (int i = 0; i < this.attachmentAreas.Count; i++)
		{
			this.attachmentAreaStrings.Add(this.attachmentAreas[i].areaName);
		}
		this.objectName = base.gameObject.name;
		// Cuts the last seven characters, the length of "(Clone)". For example
		// "pill-deadly(Clone)" becomes "pill-deadly", the name ObjectEaten compares against.
		if (this.objectName.Contains("(Clone)"))
		{
			this.objectName = this.objectName.Remove(this.objectName.Length - 7);
		}
	}

	public void TestIfRightQuestItem()
	{
		// Sends "lock" only when both the act and the position match the configured quest values.
		if (PatientManager.instance.currentAct == this.correctQuestAct && PatientManager.instance.currentPosition == this.correctQuestPos)
		{
			this.objectManagerFSM.SendEvent("lock");
		}
	}

	private IEnumerator SetDelayedCollider()
	{
		yield return new WaitForEndOfFrame();
		if (this.col == null)
		{
			this.col = this.useProxyCollider.GetComponent<Collider2D>();
		}
		yield break;
	}

	public IEnumerator WaitAndBringToForeground()
	{
		// The mode and foreground checks happen once, before the wait. BringToFront checks
		// isInForeground again, so a bring-to-front in the meantime is not applied twice.
		if (this.bringToFrontMode == PickableObject.BringToFrontModeEnum.AtSpawn && !this.isInForeground)
		{
			yield return new WaitForSeconds(this.bringToFrontAtSpawnTiming);
			this.BringToFront();
		}
		yield break;
	}

	public void TryToUnlockWithDelay(float delay, bool stayPinned)
	{
		if (this.useProxyCollider == null)
		{
			this.col = base.GetComponent<Collider2D>();
		}
		else
		{
			this.col = this.useProxyCollider.GetComponent<Collider2D>();
		}
		// The collider stays off for the whole delay and comes back on in
		// TryToUnlockWithDelayRoutine.
		this.col.enabled = false;
		base.StartCoroutine(this.TryToUnlockWithDelayRoutine(delay));
	}

	private IEnumerator TryToUnlockWithDelayRoutine(float delay)
	{
		yield return new WaitForSeconds(delay);
		this.col.enabled = true;
		// The collider is re-enabled either way, but "unlock" is sent only when a StatusManager
		// exists and owns no symbiotic symptoms.
		if (this.statusManager != null && this.statusManager.ownedSymbioticSymptoms.Count == 0)
		{
			this.objectManagerFSM.SendEvent("unlock");
		}
		yield break;
	}

	/// <summary>
	/// Names the area after the origin object's slot side. For example, bodyPart "arm" with a slot
	/// area containing "right" gives "arm-right", and any other slot area gives "arm-left". areaID
	/// must be a valid index into both lists.
	/// </summary>
	public void AutoSetAttachmentArea(string bodyPart, int areaID)
	{
		string side;
		if (this.originObject.GetComponent<StatusManager>().attachmentSlot.area.Contains("right"))
		{
			side = "right";
		}
		else
		{
			side = "left";
		}
		string areaName = bodyPart + "-" + side;
		this.attachmentAreas[areaID].areaName = areaName;
		this.attachmentAreaStrings[areaID] = areaName;
	}

	public void SetPickable(bool stayPinned)
	{
		base.StartCoroutine(this.SetPickableRoutine(stayPinned));
	}

	/// <summary>
	/// Waits for the end of the frame and finds the collider if it is still missing. Only the first
	/// call, while isPickable is false, changes state. A pinned object only gets a trigger
	/// collider. Otherwise it is unparented when unparentWhenPicked allows, becomes a dynamic body
	/// and gets a solid collider.
	/// </summary>
	private IEnumerator SetPickableRoutine(bool stayPinned)
	{
		yield return new WaitForEndOfFrame();
		if (this.col == null)
		{
			if (this.useProxyCollider == null)
			{
				this.col = base.GetComponent<Collider2D>();
			}
			else
			{
				this.col = this.useProxyCollider.GetComponent<Collider2D>();
			}
		}
		if (!this.isPickable)
		{
			this.hyperlink.isActive = true;
			this.isPickable = true;
			this.col.enabled = true;
			if (!stayPinned)
			{
				if (base.transform.parent != null && this.unparentWhenPicked)
				{
					base.transform.SetParent(null);
				}
				this.r.isKinematic = false;
				this.col.isTrigger = false;
			}
			else
			{
				this.col.isTrigger = true;
			}
		}
		if (this.bringToFrontMode == PickableObject.BringToFrontModeEnum.WhenSetPickable)
		{
			this.BringToFront();
		}
		yield break;
	}

	/// <summary>
	/// Adds 1500 to every sorting order and subtracts the stored offset. For example, order 20 with
	/// offset 30 becomes 1490. The same shift is applied to the renderers of each symbiotic
	/// symptom. isInForeground makes repeated calls do nothing.
	/// </summary>
	public void BringToFront()
	{
		if (!this.isInForeground)
		{
			foreach (Renderer renderer in this.renderedParts.renderers)
			{
				renderer.sortingOrder += 1500;
				renderer.sortingOrder -= this.currentSortingOrderOffset;
			}
			if (this.statusManager != null)
			{
				for (int i = 0; i < this.statusManager.ownedSymbioticSymptoms.Count; i++)
				{
					foreach (Renderer renderer in this.statusManager.ownedSymbioticSymptoms[i].GetComponent<RenderedParts>().renderers)
					{
						renderer.sortingOrder += 1500;
						renderer.sortingOrder -= this.currentSortingOrderOffset;
					}
				}
			}
			this.currentSortingOrderOffset = 0;
			this.isInForeground = true;
		}
	}

	public void SetUnpickable()
	{
		if (this.isPickable)
		{
			// Makes the tool release the object first, if the tool is holding it.
			if (this.wunderTool.pickedObject == base.gameObject)
			{
				this.wunderTool.DropObject();
			}
			this.isPickable = false;
			// The collider is switched off only for a kinematic body, so a loose dynamic object
			// keeps colliding.
			if (this.r.isKinematic)
			{
				this.col.enabled = false;
			}
			this.hyperlink.isActive = false;
		}
	}

	public void ObjectEaten()
	{
		// The particle prefab is loaded from Resources on every call.
		this.eatingParticles = (Resources.Load("particles/eating-particles", typeof(GameObject)) as GameObject);
		Instantiate<GameObject>(this.eatingParticles, base.transform.position, Quaternion.identity);
		if (this.wunderTool.pickedObject != null && this.wunderTool.pickedObject == base.gameObject)
		{
			this.wunderTool.DropObject();
		}
		if (this.statusManager.isEdible)
		{
			// An edible object that no block of the active recipe lists costs 10 wax and plays the
			// deadly sound. A listed object is removed from its block, and the sound played
			// depends on whether the name is "pill-deadly".
			BlockManager.Block block = this.blockManager.activeRecipe.blocks.Find((BlockManager.Block b) => b.blockObjects.Contains(base.gameObject));
			if (block == null)
			{
				this.healthManager.ModifyWax(-10f);
				MasterAudio.PlaySound("patient-eating-deadly", 1f, null, 0f, null, false, false);
			}
			else
			{
				block.blockObjects.Remove(base.gameObject);
				if (this.objectName == "pill-deadly")
				{
					MasterAudio.PlaySound("patient-eating-deadly", 1f, null, 0f, null, false, false);
				}
				else
				{
					MasterAudio.PlaySound("patient-eating-cured", 1f, null, 0f, null, false, false);
				}
			}
		}
		// Runs for every eaten object, edible or not, moving it to the scene object named
		// "mouth-hitbox" over 0.2 seconds.
		LeanTween.move(base.gameObject, GameObject.Find("mouth-hitbox").transform.position, 0.2f);
	}

	public void DisableParticles(float delay)
	{
		if (this.particlesToDisable != null)
		{
			// Started by name so that EnableParticles can stop it by name.
			base.StartCoroutine("DisableParticlesRoutine", delay);
		}
	}

	public void PlayRespawnAnimation()
	{
		if (this.respawnAnimation != string.Empty)
		{
			SkeletonAnimation skelAnim = base.GetComponent<SkeletonAnimation>();
			skelAnim.state.SetAnimation(0, this.respawnAnimation, false);
		}
	}

	private IEnumerator DisableParticlesRoutine(float delay)
	{
		// Emission stops at once, and looping is switched off only after the delay.
		this.particlesToDisable.emit = false;
		this.particlesDisabled = true;
		yield return new WaitForSeconds(delay);
		if (this.particlesToDisable != null)
		{
			this.particlesToDisable.loop = false;
		}
		yield break;
	}

	public void EnableParticles()
	{
		// Cancels a pending DisableParticlesRoutine so it cannot turn looping off after particles
		// are re-enabled.
		base.StopCoroutine("DisableParticlesRoutine");
		if (this.particlesToDisable != null)
		{
			this.particlesToDisable.loop = true;
			this.particlesToDisable.emit = true;
			this.particlesDisabled = false;
		}
	}

	/// <summary>
	/// There are two cases. While picked, the object takes a ready, non-oven area that does not
	/// already hold it and is below maxOccupation, or any oven if an "oven" entry is wanted; that
	/// oven branch does not check readiness. While not picked, only a ready oven that is wanted and
	/// does not hold it qualifies, and the object is pinned there at once through WunderTool.
	/// </summary>
	private void SetAttachmentArea(Collider2D coll)
	{
		if (this.useProxyAttacher == null && base.tag != "bodyCollider" && this.isPickable && !this.isAttached && this.isPicked && coll.tag == "attachmentArea" && this.attachmentArea == null)
		{
			AttachmentArea area = coll.GetComponent<AttachmentArea>();
			if (!area.isOven && area.isReady && !area.occupiedBy.Contains(base.gameObject) && area.occupiedBy.Count < area.maxOccupation)
			{
				this.attachmentArea = coll.gameObject;
			}
			else if (area.isOven)
			{
				if (this.attachmentAreas.Find((PickableObject.WantedAttachmentArea ar) => ar.areaName == "oven") != null)
				{
					this.attachmentArea = coll.gameObject;
				}
			}
		}
		else if (this.useProxyAttacher == null && base.tag != "bodyCollider" && this.isPickable && !this.isAttached && !this.isPicked && coll.tag == "attachmentArea" && this.attachmentArea == null)
		{
			AttachmentArea area = coll.GetComponent<AttachmentArea>();
			if (area.isOven && area.isReady && this.attachmentAreas.Find((PickableObject.WantedAttachmentArea ar) => ar.areaName == "oven") != null && !area.occupiedBy.Contains(base.gameObject))
			{
				this.attachmentArea = coll.gameObject;
				this.wunderTool.PinObject(this.attachmentArea, base.gameObject);
			}
		}
	}

	/// <summary>
	/// Enter and Stay run the same check, so an area that already overlaps when the object enters
	/// the "picked" state is still found.
	/// </summary>
	private void OnTriggerEnter2D(Collider2D coll)
	{
		if (this.isAttachable && this.attachmentArea == null && this.objectManagerFSM != null && this.objectManagerFSM.ActiveStateName == "picked")
		{
			this.SetAttachmentArea(coll);
		}
	}

	private void OnTriggerStay2D(Collider2D coll)
	{
		if (this.isAttachable && this.attachmentArea == null && this.objectManagerFSM != null && this.objectManagerFSM.ActiveStateName == "picked")
		{
			this.SetAttachmentArea(coll);
		}
	}

	private void OnTriggerExit2D(Collider2D coll)
	{
		// Clears attachmentArea only when the object leaves the same area it recorded.
		if (this.isAttachable && this.useProxyAttacher == null && base.tag != "bodyCollider" && coll.tag == "attachmentArea" && this.attachmentArea == coll.gameObject)
		{
			this.attachmentArea = null;
		}
	}

	/// <summary>
	/// Settings for one wanted area. Only areaName is read in this class, where it is matched
	/// against area names such as "oven".
	/// </summary>
	[Serializable]
	public class WantedAttachmentArea
	{
		public string areaName;

		public bool snap;

		public bool dontSnapRotate;

		public float snapRotation;

		public Vector3 snapPosition;
	}

	public enum BringToFrontModeEnum
	{
		AtSpawn,
		WhenPicked,
		WhenSetPickable,
		DontBringToFront
	}

	public enum ObjectSize
	{
		Small,
		Medium,
		Large
	}
}
