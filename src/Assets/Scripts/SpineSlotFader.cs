/*
 * Fades the alpha of individual Spine slots, or of all slots. The public methods queue SlotFading
 * entries. Update steps each entry's alpha from the slot's current value by speed times deltaTime
 * until it reaches 0 or 1, then clears the entry's direction. Start must have cached the skeleton;
 * before that the methods add nothing. Finished entries stay in the list with an empty direction.
 */
using UnityEngine;
using Spine;
using System.Collections.Generic;
using Spine.Unity;

public class SpineSlotFader : MonoBehaviour {
	
	
	public SkeletonAnimation skelAnim;
	Skeleton s;
	List <SlotFading> slotsToFade = new List <SlotFading> ();
	

	void Start () {
		if (skelAnim == null)
			skelAnim = GetComponent <SkeletonAnimation> ();
		
		s = skelAnim.skeleton;
	}

	/// <summary>
	/// When the slot reaches 0 alpha, the given rigidbody is made kinematic and its velocity is
	/// zeroed.
	/// </summary>
	public void FadeOut (float fadeSpeed, float delay, string slotString, Rigidbody2D boneRigidbody) {
		if (s != null) {
			SlotFading slotFade = new SlotFading ();
			slotFade.speed = fadeSpeed;
			slotFade.fadeDirection = "out";
			slotFade.slot = s.FindSlot (slotString);
			slotFade.r = boneRigidbody;
			
			slotsToFade.Add (slotFade);
		}
	}

	public void FadeOut (float fadeSpeed, float delay, string slotString) {
		if (s != null) {
			SlotFading slotFade = new SlotFading ();
			slotFade.speed = fadeSpeed;
			slotFade.fadeDirection = "out";
			slotFade.slot = s.FindSlot (slotString);
			slotsToFade.Add (slotFade);
		}
	}

	/// <summary>
	/// Queues one entry per slot in the skeleton's current slot list.
	/// </summary>
	public void FadeOutAllSlots (float fadeSpeed, float delay) {
		if (s != null) {
			foreach (Slot oneSlot in s.Slots) {
				SlotFading slotFade = new SlotFading ();
				slotFade.speed = fadeSpeed;
				slotFade.fadeDirection = "out";
				slotFade.slot = oneSlot;
				slotsToFade.Add (slotFade);
			}
		}
	}

	public void FadeIn (float fadeSpeed, float delay, string slotString) {
		if (s != null) {
			SlotFading slotFade = new SlotFading ();
			slotFade.speed = fadeSpeed;
			slotFade.fadeDirection = "in";
			slotFade.slot = s.FindSlot (slotString);
			slotsToFade.Add (slotFade);
		}
	}

	void Update () {

		foreach (SlotFading slotFade in slotsToFade) {

			if (slotFade.fadeDirection == "out" ) {

				// Alpha is reread from the slot each frame, so outside color changes are
				// respected. At speed 2, alpha 1 reaches 0 after 0.5 s.
				slotFade.slotColor = new Color (slotFade.slot.R, slotFade.slot.G, slotFade.slot.B, slotFade.slot.A);
				slotFade.a = slotFade.slotColor.a;
				slotFade.a -= Time.deltaTime * slotFade.speed;

				if (slotFade.a < 0) {
					slotFade.a = 0;
				}

				Color c = new Color (slotFade.slot.R, slotFade.slot.G, slotFade.slot.B, slotFade.a);
				slotFade.slot.SetColor (c);

				// The exact comparison works because alpha was clamped to 0 above.
				if (slotFade.a == 0) {
					slotFade.fadeDirection = string.Empty;
					// The rigidbody is cleared after freezing, so this runs once per entry.
					if (slotFade.r != null) {
						slotFade.r.isKinematic = true;
						slotFade.r.velocity = new Vector2 (0, 0);
						slotFade.r = null;
					}
				}

			}

			if (slotFade.fadeDirection == "in") {
				slotFade.slotColor = new Color (slotFade.slot.R, slotFade.slot.G, slotFade.slot.B, slotFade.slot.A);
				slotFade.a = slotFade.slotColor.a;
				slotFade.a += Time.deltaTime * slotFade.speed;
				
				if (slotFade.a > 1) {
					slotFade.a = 1;
				}

				Color c = new Color (slotFade.slot.R, slotFade.slot.G, slotFade.slot.B, slotFade.a);
				slotFade.slot.SetColor (c);

				// The exact comparison works because alpha was clamped to 1 above.
				if (slotFade.a == 1) {
					slotFade.fadeDirection = string.Empty;
				}
			}
		}
	}

	/// <summary>
	/// Per-slot fade state. slotColor and a are rewritten on every Update pass.
	/// </summary>
	public class SlotFading {
		public Slot slot;
		public Color slotColor;
		public float a;
		public Rigidbody2D r;
		public float speed = 1;
		public string fadeDirection = string.Empty;
	}
}
