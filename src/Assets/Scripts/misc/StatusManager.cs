/*
 * Manages one symptom object from spawn to cure. Start registers it with the block manager and
 * subscribes to Spine animation and patient-state events. It also sets up sprite faders and picks
 * a random skin. Start, MakeBurnable and OnDestroy keep the patient's burnable counter in step.
 * Symbiotic symptoms link through slots: an owner gives out free slots and lowers its ornament
 * count as each ornament is cured, and it unlocks itself when the count reaches zero. Lock and
 * unlock events go between the "object-manager" FSMs of owner and owned objects at the end of the
 * frame. SymptomCured runs only once and starts the configured cured effect, and the animation
 * listener may then despawn the object.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Spine;
using Spine.Unity;

public class StatusManager : MonoBehaviour {
	
	[Header("Object Settings")]
	public string toolNeeded = string.Empty;
	public int sortingDepth = 1;
	public bool isPersistent = false;
	public bool isEdible = false;
	public bool isBurnable = false;
	/// <summary>
	/// UnlockSymptom ignores calls while this is true.
	/// </summary>
	[HideInInspector]
	public bool isInOvenSpawnQueue = false;
	public bool preventRotation = false;
	public bool allowSpawnOnClothes = false;
	[AdvancedInspector.Inspect("IsEdible")]
	public GameObject despawnCloudAnchor;
	public bool hueVariations = false;
	/// <summary>
	/// LateUpdate picks one random _Hue between min and max, and the attribute limits both bounds
	/// to -0.5 to 0.5.
	/// </summary>
	[AdvancedInspector.Inspect("HasHueVariations")][AdvancedInspector.RangeValue(-0.5f, 0.5f)]
	public AdvancedInspector.RangeFloat hueRange;
	[AdvancedInspector.Inspect("HasHueVariations")]
	public Material spineMaterial;
	/// <summary>
	/// Makes sure the hue is applied only once, on the first LateUpdate after Start where a
	/// SkeletonAnimation is present.
	/// </summary>
	private bool didChangeHue = false;
	[HideInInspector]
	public bool isOverridingSortingOrder = false;
	
	[Header("Symbiotic Settings")]
	public List<SymbioticSlotList> ornamentSlots = new List<SymbioticSlotList>();
	public List<SymbioticSlotList> treasureSlots = new List<SymbioticSlotList>();
	
	[Header("Spawn Settings")]
	[AdvancedInspector.Inspect]
	public bool fadeInOnSpawn = false;
	[AdvancedInspector.Inspect("HasFade")]
	public float fadeSpeed = 1.5f;
	public string spawnAnimation;
	public bool randomSkins = false;
	[AdvancedInspector.Inspect("HasRandomSkins")]
	public List<string> skinsList = new List<string>();
	
	[Header("Cured Settings")]
	[AdvancedInspector.Inspect]
	public CuredEffect curedEffect;
	[AdvancedInspector.Inspect("HasNotSimplyDestroy")]
	public bool unparentOnCured = false;
	/// <summary>
	/// Applies to every owned symbiotic symptom, not only treasures. They are moved under
	/// attachmentSlot, so attachmentSlot must be set when this is true and owners exist.
	/// </summary>
	public bool reParentTreasureSymptoms = true;
	[AdvancedInspector.Inspect("HasNotSimplyDestroy")]
	public bool destroyAfterCured = true;
	[AdvancedInspector.Inspect("HasNotSimplyDestroy")]
	public bool disableCollidersOnCured = true;
	[AdvancedInspector.Inspect("HasCuredAnimation")]
	public string curedAnimation;
	[AdvancedInspector.Inspect("HasCuredAnimation")]
	public int curedAnimationTrack;
	[AdvancedInspector.Inspect("HasCuredAnimation")]
	public List<int> clearTracksOnCuredAnimation = new List<int>();
	[AdvancedInspector.Inspect("HasCuredAnimation")]
	public bool curedAnimationIsLooping;
	[AdvancedInspector.Inspect("HasCuredAnimation")]
	public float curedAnimationDelay = 0f;
	public bool particlesOnCured = true;
	public string curedSound = string.Empty;
	public float curedSoundDelay = 0f;
	
	[HideInInspector]
	public int ownedOrnamentSymptomsCount = 0;
	[HideInInspector]
	public List<GameObject> ownedSymbioticSymptoms = new List<GameObject>();
	[HideInInspector]
	public string symbioticType = string.Empty;
	[HideInInspector]
	public GameObject hasSymbioticOwner = null;
	
	[HideInInspector]
	public bool doAutodetect = false;
	
	[HideInInspector]
	public string visibility = "visible";
	
	[HideInInspector]
	public SymptomAttachmentSlot attachmentSlot;
	[HideInInspector]
	public bool ornamentsLoaded = false;
	[HideInInspector]
	public bool dealsDamage = false;
	
	/// <summary>
	/// The Inspect attributes above name these predicates to decide which fields the inspector
	/// shows.
	/// </summary>
	private bool IsEdible() {
		return isEdible;
	}
	
	private bool HasCuredAnimation() {
		return curedEffect == CuredEffect.Animation;
	}
	
	private bool HasFade() {
		return fadeInOnSpawn || curedEffect == CuredEffect.FadeOut;
	}
	
	private bool HasNotSimplyDestroy() {
		return curedEffect != CuredEffect.SimplyDestroy;
	}
	
	private bool HasHueVariations() {
		return hueVariations;
	}
	
	private bool HasRandomSkins() {
		return randomSkins;
	}
	
	/// <summary>
	/// Detaching first makes localScale equal world scale. Reattaching keeps the world scale, so
	/// the object ends at originalScale in world space whatever the parent's scale.
	/// </summary>
	public void ResetScale() {
		Transform parentTemp = transform.parent;
		transform.parent = null;
		transform.localScale = originalScale;
		transform.parent = parentTemp;
	}
	
	/// <summary>
	/// Set by SetBlock; the block manager is told about the cure only when isInBlock is true.
	/// </summary>
	private BlockManager.Block block;
	private bool isInBlock = false;
	
	[HideInInspector]
	public bool symptomIsCured = false;
	
	private GameObject curedParticles;
	
	private SymptomManager symptomManager;
	private HiddenObject hiddenObject;
	private SkeletonAnimation skeletonAnimation;
	private BlockManager blockManager;
	private Collider2D coll;
	private PatientManager patientManager;
	[HideInInspector]
	public PlayMakerFSM objectManagerFSM;
	
	private RenderedParts renderedParts;
	/// <summary>
	/// Captured in Awake and captured again on the second LateUpdate.
	/// </summary>
	public Vector3 originalScale;
	[HideInInspector]
	public bool existingFromStart = false;
	
	/// <summary>
	/// Defaults to this object's transform when the particles are spawned.
	/// </summary>
	public Transform curedParticleRoot;
	
	void Awake() {
		originalScale = transform.lossyScale;
		hiddenObject = GetComponent<HiddenObject>();
		coll = GetComponent<Collider2D>();
		
		// Loaded once here so SymptomCured can instantiate the prefab.
		curedParticles = Resources.Load("particles/cured-particles", typeof(GameObject)) as GameObject;
	}
	
	void Start() {
		
		symptomManager = SymptomManager.instance;
		blockManager = BlockManager.instance;
		patientManager = PatientManager.instance;
		
		// Every symptom adds itself to the block manager's spawned list as soon as it starts.
		blockManager.spawnedSymptoms.Add(gameObject);
		
		if(GetComponent<SkeletonAnimation>() != null) {
			skeletonAnimation = GetComponent<SkeletonAnimation>();
			// These handlers are removed in OnDestroy so Spine does not call back into a destroyed
			// object.
			skeletonAnimation.state.Complete += AnimationCompleteListener;
			skeletonAnimation.state.Event += AnimationEventListener;
		}
		
		patientManager.OnPatientStateChange += OnPatientStateChangeListener;
		
		objectManagerFSM = PlayMakerFSM.FindFsmOnGameObject(gameObject, "object-manager");
		
		renderedParts = GetComponent<RenderedParts>();
		
		// Faders are prepared at spawn for both fade-in and a later fade-out. Destructible takes
		// priority over SpriteRenderer; otherwise the fader keeps its default mode.
		if(curedEffect == CuredEffect.FadeOut || fadeInOnSpawn) {
			foreach(Renderer renderer in renderedParts.renderers) {
				SpriteFader sf = renderer.gameObject.GetComponent<SpriteFader>() ?? renderer.gameObject.AddComponent<SpriteFader>();
				if(renderer.gameObject.GetComponent<Destructible2D.D2dDestructible>() != null) {
					sf.fadeMode = SpriteFader.FadeModeComponent.Destructible;
				} else if(renderer.gameObject.GetComponent<SpriteRenderer>() != null) {
					sf.fadeMode = SpriteFader.FadeModeComponent.SpriteRenderer;
				}
				
				if(fadeInOnSpawn) {
					sf.FadeIn(fadeSpeed, 0f);
				}
			}
		}
		
		// Shuffling and taking the first entry picks a random skin, so skinsList needs at least
		// one entry and a SkeletonAnimation must be present.
		if(randomSkins) {
			skinsList.Shuffle();
			SetSkin(skinsList[0]);
		}
		
		// Persistent objects are not counted. OnDestroy subtracts under the same condition so the
		// counter balances.
		if(isBurnable && !isPersistent) {
			patientManager.burnableCounter++;
		}
		
	}
	
	public void ActivatePersistence() {
		SavegameSystem.instance.AddPersistentObject(gameObject);
	}
	
	public void DeactivatePersistence() {
		SavegameSystem.instance.RemovePersistentObject(gameObject);
	}
	
	/// <summary>
	/// Counts the object and makes it attachable only on the first call; later calls do nothing.
	/// </summary>
	public void MakeBurnable() {
		if(!isBurnable) {
			if(!isPersistent) {
				patientManager.burnableCounter++;
			}
			isBurnable = true;
			if(GetComponent<PickableObject>() != null) {
				GetComponent<PickableObject>().isAttachable = true;
			}
		}
	}
	
	void OnDestroy() {
		
		if(skeletonAnimation != null) {
			skeletonAnimation.state.Complete -= AnimationCompleteListener;
			skeletonAnimation.state.Event -= AnimationEventListener;
		}
		
		// patientManager is still null if Start never ran, so no unsubscribe or decrement happens
		// then.
		if(patientManager != null) {
			patientManager.OnPatientStateChange -= OnPatientStateChangeListener;
		}
		
		if(isBurnable && !isPersistent && patientManager != null) {
			patientManager.burnableCounter--;
		}
		
	}
	
	/// <summary>
	/// Example: with treasureSlots empty, a new slot is added on this object inside a group with
	/// the default listID "A", and it is returned occupied whatever listID was asked for. Otherwise
	/// the group matching listID is shuffled and a random free slot is taken. The method returns
	/// null for an unknown type, an unknown listID or a full group.
	/// </summary>
	public SymbioticSlot GetFreeSymbioticSlot (string symbioticTypeToGet, string listID) {
	
		SymbioticSlot symbioticSlot = null;
		
		if(symbioticTypeToGet == "treasure") {
			SymbioticSlotList symbioticSlotList = treasureSlots.Find(s => s.listID == listID);
			if(treasureSlots.Count == 0) {
				symbioticSlot = gameObject.AddComponent<SymbioticSlot>();
				symbioticSlot.parentSymptom = gameObject;
				treasureSlots.Add(new SymbioticSlotList());
				treasureSlots[0].symbioticSlots.Add(symbioticSlot);
			} else if(symbioticSlotList != null) {
				symbioticSlotList.symbioticSlots.Shuffle();
				symbioticSlot = symbioticSlotList.symbioticSlots.Find(s => s.isOccupied == false);
			}
		} else if(symbioticTypeToGet == "ornament") {
			SymbioticSlotList symbioticSlotList = ornamentSlots.Find(s => s.listID == listID);
			if(ornamentSlots.Count == 0) {
				symbioticSlot = gameObject.AddComponent<SymbioticSlot>();
				symbioticSlot.parentSymptom = gameObject;
				ornamentSlots.Add(new SymbioticSlotList());
				ornamentSlots[0].symbioticSlots.Add(symbioticSlot);
			} else if(symbioticSlotList != null) {
				symbioticSlotList.symbioticSlots.Shuffle();
				symbioticSlot = symbioticSlotList.symbioticSlots.Find(s => s.isOccupied == false);
			}
		}
		
		// Nothing here frees a slot again; occupancy stays set.
		if(symbioticSlot != null) {
			symbioticSlot.isOccupied = true;
		}
		
		return symbioticSlot;
	}
	
	public void EnablePersistentAttachmentArea() {
		// Acts only while the patient is "ready", and expects an area with the slot's name to
		// exist.
		if(patientManager.patientStatus == "ready") {
			blockManager.persistentAttachmentAreas.Find(a => a.areaName == attachmentSlot.area).areaIsEnabled = true;
		}
	}
	
	public void EnablePersistentAttachmentArea(string area) {
		if(patientManager.patientStatus == "ready") {
			blockManager.persistentAttachmentAreas.Find(a => a.areaName == area).areaIsEnabled = true;
		}
	}
	
	/// <summary>
	/// Called by an owned ornament when it is cured. Example: a count of 2 drops to 1 on the first
	/// cure and to 0 on the second, which sends "unlock" to this owner at the end of the frame.
	/// </summary>
	public void OrnamentCuredTest(GameObject ownedSymptom) {
		
		ownedOrnamentSymptomsCount--;
		
		if(ownedOrnamentSymptomsCount == 0) {
			StartCoroutine(SendDelayedFSMEvent(objectManagerFSM, "unlock"));
		}
		
		ownedSymbioticSymptoms.Remove(ownedSymptom);
		
	}
	
	/// <summary>
	/// Waits until the end of the current frame, then skips the event if the FSM is missing or
	/// destroyed.
	/// </summary>
	System.Collections.IEnumerator SendDelayedFSMEvent(PlayMakerFSM fsm, string eventString) {
		yield return new WaitForEndOfFrame();
		if(fsm != null) {
			fsm.SendEvent(eventString);
		}
	}
	
	public void RemoveFromBlock () {
		Debug.LogWarning("Remove from Block got triggered! Where do I use this??");
		blockManager.activeRecipe.blocks.Find(b => b == block).blockObjects.Remove(gameObject);
	}
	
	/// <summary>
	/// The managers are looked up lazily so this works before Start has run. A dead patient or a
	/// queued oven spawn blocks the unlock, and an owner then receives "unlock-orn" or "unlock-tre"
	/// according to symbioticType.
	/// </summary>
	public void UnlockSymptom () {
		
		if(patientManager == null) {
			patientManager = PatientManager.instance;
		}
		if(patientManager.patientStatus == "dead") {
			return;
		}
		if(isInOvenSpawnQueue) {
			return;
		}
		if(objectManagerFSM == null) {
			objectManagerFSM = PlayMakerFSM.FindFsmOnGameObject(gameObject, "object-manager");
		}
		objectManagerFSM.SendEvent("unlock");
		
		if(hasSymbioticOwner && symbioticType == "ornament") {
			StartCoroutine(SendDelayedFSMEvent(PlayMakerFSM.FindFsmOnGameObject(hasSymbioticOwner, "object-manager"), "unlock-orn"));
		} else if (hasSymbioticOwner && symbioticType == "treasure") {
			StartCoroutine(SendDelayedFSMEvent(PlayMakerFSM.FindFsmOnGameObject(hasSymbioticOwner, "object-manager"), "unlock-tre"));
		}
		
	}
	
	/// <summary>
	/// Sends "lock" to each owned symptom that still exists, at the end of the frame.
	/// </summary>
	public void LockOrnamentSymptoms () {
		foreach(GameObject ownedSymptom in ownedSymbioticSymptoms) {
			if(ownedSymptom != null) {
				StartCoroutine(SendDelayedFSMEvent(PlayMakerFSM.FindFsmOnGameObject(ownedSymptom, "object-manager"), "lock"));
			}
		}
	}
	
	public void UnlockOrnamentSymptoms () {
		foreach(GameObject ownedSymptom in ownedSymbioticSymptoms) {
			if(ownedSymptom != null) {
				StartCoroutine(SendDelayedFSMEvent(PlayMakerFSM.FindFsmOnGameObject(ownedSymptom, "object-manager"), "unlock"));
			}
		}
	}
	
	public void SetBlock (BlockManager.Block blockToSet) {
		block = blockToSet;
		isInBlock = true;
	}
	
	/// <summary>
	/// The symptomIsCured guard makes repeated calls do nothing. Owned symptoms are moved under the
	/// attachment slot first, so they are not destroyed with this object if they were its children.
	/// Then they are unlocked, and the owner is told only if it is not cured yet. The cured effect
	/// runs next, and colliders and the slot are released last.
	/// </summary>
	public void SymptomCured () {
		
		if(!symptomIsCured) {
			
			symptomIsCured = true;
			
			if(curedSound != string.Empty) {
				DarkTonic.MasterAudio.MasterAudio.PlaySound(curedSound, 1f, null, curedSoundDelay);
			}
		
			for (int i = 0; i < ownedSymbioticSymptoms.Count; i++) {
				
				if(ownedSymbioticSymptoms[i] != null) {
				
					if(reParentTreasureSymptoms) {
						ownedSymbioticSymptoms[i].transform.parent = attachmentSlot.transform;
					}
					
					StartCoroutine(SendDelayedFSMEvent(PlayMakerFSM.FindFsmOnGameObject(ownedSymbioticSymptoms[i], "object-manager"), "unlock"));
				}
			
			}
			
			if(hasSymbioticOwner != null && hasSymbioticOwner.GetComponent<StatusManager>() != null && hasSymbioticOwner.GetComponent<StatusManager>().symptomIsCured == false) {
				hasSymbioticOwner.GetComponent<StatusManager>().OrnamentCuredTest(gameObject);
			}
			
			if(unparentOnCured) {
				transform.parent = null;
			}
		
			if(particlesOnCured) {
				
				if(curedParticleRoot == null) {
					curedParticleRoot = transform;
				}
				// Without a set root, particles spawn at this object's own position.
				GameObject spawnedParticles = Instantiate(curedParticles, curedParticleRoot.position, Quaternion.identity);
				spawnedParticles.GetComponent<ParticlePlayground.PlaygroundParticlesC>().emit = true;
			}
			
			if(hiddenObject != null) {
				hiddenObject.SymptomCured();
			}
			
			if(isInBlock) {
				blockManager.SymptomCured(gameObject, block);
			}
			
			// Explode expects an ExplodingObject component, and Animation expects a
			// SkeletonAnimation.
			if(curedEffect == CuredEffect.FadeOut) {
				
				foreach(Renderer renderer in renderedParts.renderers) {
					SpriteFader sf = renderer.gameObject.GetComponent<SpriteFader>() ?? renderer.gameObject.AddComponent<SpriteFader>();
					if(renderer.gameObject.GetComponent<Destructible2D.D2dDestructible>() != null) {
						sf.fadeMode = SpriteFader.FadeModeComponent.Destructible;
					} else if(renderer.gameObject.GetComponent<SpriteRenderer>() != null) {
						sf.fadeMode = SpriteFader.FadeModeComponent.SpriteRenderer;
					}
					
					if(destroyAfterCured) {
						sf.FadeOutAndDestroy(fadeSpeed, 0f);
					} else {
						sf.FadeOut(fadeSpeed, 0f);
					}						

				}
				
			} else if (curedEffect == CuredEffect.Explode) {
				
				Explode();
				
			} else if (curedEffect == CuredEffect.Animation) {
				
				StartCoroutine(CuredAnimationRoutine());
				
			} else if (curedEffect == CuredEffect.SimplyDestroy) {
				symptomManager.DespawnSymptom(gameObject);
			}
			
			
			if(disableCollidersOnCured) {
				DisableAllColliders();
			}
			
			// Objects named "mosquito" leave occSym untouched.
			if(attachmentSlot != null && gameObject.name != "mosquito") {
				attachmentSlot.occSym = false;
			}
					
		}
		
	}
	
	/// <summary>
	/// After the delay, timeScale is set back to 1 so a slowed or stopped skeleton plays the cured
	/// animation. The listed tracks are cleared before the animation is set.
	/// </summary>
	IEnumerator CuredAnimationRoutine () {
		
		yield return new WaitForSeconds(curedAnimationDelay);
		
		skeletonAnimation.timeScale = 1f;
		
		if(clearTracksOnCuredAnimation.Count > 0) {
			foreach(int track in clearTracksOnCuredAnimation) {
				skeletonAnimation.state.ClearTrack(track);
			}
		}
		skeletonAnimation.state.SetAnimation(curedAnimationTrack, curedAnimation, curedAnimationIsLooping);
	}
	
	private bool outOfBoundsError = false;
	
	private bool oneFramePassed = false;
	private bool gotOriginalScale = false;
	
	/// <summary>
	/// The first call only marks that a frame has passed, and the second call captures lossyScale
	/// again. This way the stored scale includes any change made during the first frame.
	/// </summary>
	void LateUpdate () {
		
		if(oneFramePassed && !gotOriginalScale) {
			gotOriginalScale = true;
			originalScale = transform.lossyScale;
		}
		if(!oneFramePassed) {
			oneFramePassed = true;
		}
		
		// Keeps world rotation at zero every frame until the symptom is cured.
		if(!symptomIsCured && preventRotation) {
			transform.rotation = Quaternion.Euler(0f, 0f, 0f);
		}
		
		if(hueVariations && !didChangeHue && GetComponent<SkeletonAnimation>() != null) {
			didChangeHue = true;
			// A single random hue is shared by all renderers through one property block. Parts
			// whose names mark obstacles, slice or suture points, or scratchable areas keep their
			// own colours.
			MaterialPropertyBlock mpb = new MaterialPropertyBlock();
			mpb.SetFloat("_Hue", UnityEngine.Random.Range(hueRange.min, hueRange.max));
			foreach(Renderer renderer in renderedParts.renderers) {
				string name = renderer.gameObject.name;
				if(!name.Contains("obstacle") && !name.Contains("slice-point") && !name.Contains("suture-point") && !name.Contains("scratchable")) {
					renderer.SetPropertyBlock(mpb);
				}
			}
		}
		
		// Logs only the first time the object goes beyond plus or minus 50 on y.
		if(transform.position.y < -50f || transform.position.y > 50f) {
			if(!outOfBoundsError) {
				Debug.LogError("Critical Error: Object ("+gameObject.name+") out of bounds, y = " +transform.position.y);
				outOfBoundsError = true;
			}
		}
		
	}
	
	void AnimationCompleteListener(TrackEntry trackEntry) {
		// Despawns only once the cured animation's own track completes after the cure, and only
		// when destroyAfterCured is set.
		if(trackEntry.IsComplete && symptomIsCured && destroyAfterCured && trackEntry.TrackIndex == curedAnimationTrack) {
			symptomManager.DespawnSymptom(gameObject);
		}
	}
	
	void AnimationEventListener (TrackEntry trackEntry, Spine.Event e) {
		// The event's name selects "damageswitch", and its string payload chooses between "damage"
		// and "nodamage"; any other payload leaves dealsDamage unchanged.
		if(!symptomIsCured && e.ToString() == "damageswitch") {
			if(e.String == "damage") {
				dealsDamage = true;
			} else if (e.String == "nodamage") {
				dealsDamage = false;
			}
		}
	}
	
	void OnPatientStateChangeListener(string state) {
		// Auto-detects only when the patient becomes "undressed" and the symptom has no owner, so
		// it relies on a HiddenObject component being present.
		if(!symptomIsCured && state == "undressed" && doAutodetect && hasSymbioticOwner == null) {
			hiddenObject.DetectObject();
		}
	}
	
	/// <summary>
	/// Disables this object's collider and those of its direct children, but not deeper
	/// descendants.
	/// </summary>
	void DisableAllColliders () {
		if(coll != null) {
			coll.enabled = false;
		}
		foreach(Transform child in transform) {
			if(child.gameObject.GetComponent<Collider2D>()) {
				child.gameObject.GetComponent<Collider2D>().enabled = false;
			}
		}
	}
	
	void Explode () {
		
		GetComponent<ExplodingObject>().ExplodeObject();
		
	}
	
	/// <summary>
	/// Throws when there is no SkeletonAnimation rather than skipping the skin.
	/// </summary>
	void SetSkin (string skinString) {
		if(skeletonAnimation != null) {
			skeletonAnimation.skeleton.SetSkin(skinString);
		} else {
			throw new NullReferenceException("skeletonAnimation was not set!");
		}
	}
	
	
	
	/// <summary>
	/// Serializable so groups can be edited in the inspector; groups created at runtime keep the
	/// default listID "A".
	/// </summary>
	[Serializable]
	public class SymbioticSlotList {
		public string listID = "A";
		public List<SymbioticSlot> symbioticSlots = new List<SymbioticSlot>();
	}
	
}
