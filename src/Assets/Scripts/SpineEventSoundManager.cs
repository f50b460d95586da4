/*
 * Turns a Spine skeleton's animation events into sounds and scene effects. Event names containing
 * "cs-" are played as a MasterAudio sound of the same name. Other names are looked up in the
 * inspector list eventSounds. A switch then adds camera shakes, particles, sorting-layer changes
 * and animation calls for specific events, using several scene singletons. The subscription made
 * in Start is removed in OnDestroy.
 */
using UnityEngine;
using Spine;
using System.Collections.Generic;
using Spine.Unity;

public class SpineEventSoundManager : MonoBehaviour {

	public SkeletonAnimation skelAnim;
	public List <EventSound> eventSounds = new List <EventSound>();

	[System.Serializable]
	public class EventSound {
		public string spineEvent;
		public string sound;
	}

	static Dictionary <string, int> od;

	void Start () {
		skelAnim.state.Event += AnimationEventListener;
	}

	void AnimationEventListener (Spine.TrackEntry trackEntry, Spine.Event e) {
		// The event's ToString text is used as its name for every comparison below.
		string eventName = e.ToString ();
		if (eventName.Contains ("cs-")) {
			DarkTonic.MasterAudio.MasterAudio.PlaySound(eventName);
		} else {
				foreach (EventSound es in eventSounds) {
					if (eventName == es.spineEvent) {
						DarkTonic.MasterAudio.MasterAudio.PlaySound(es.sound);
					}
				}
		}

		switch (eventName) {
		case "cs-a1-stein-arrives-ambient":
			ShakerManager.instance.Shake (1.5f, 1.5f, .5f, .5f);
			GameObject.Find ("stein-arrives-dust").GetComponent <ParticlePlayground.PlaygroundParticlesC> ().emit = true;
			// Each time this event fires, stein renderers move to "patients-front" and their order
			// grows by another 1550.
			foreach (Renderer r in PatientManager.instance.steinRenderers) {
				r.sortingLayerName = "patients-front";
				r.sortingOrder += 1550;
			}

			// Index 0 is skipped, so the first oven renderer keeps its current layer.
			for (int i=0; i<PatientManager.instance.ovenRenderers.Count; i++) {
				if (i != 0) {
					PatientManager.instance.ovenRenderers [i].sortingLayerName = "patients-back";
				}
			}
			break;

		case "stein-drop-panacea-recipe":
			ObjectSpawner.instance.SpawnObjectStein ("scrap-quest");
			break;

		case "cs-a3a4-magmaocean-train-splash":
			ShakerManager.instance.Shake (1.8f, 4.5f, .9f, 2.5f);
			break;

		case "cs-a3a4-magmaocean-reach-ground":
			ShakerManager.instance.Shake (1.5f, 2.5f, 1.5f, 1.5f);
			HealthManager.instance.steinSkel.state.SetAnimation (9, "idle-neutral", false);
			break;

		case "cs-a5-outro-oven-rumbles":
			ShakerManager.instance.Shake (1.6f, 2.5f, 5.5f, 5f);
			break;

		case "cs-a5-outro-outside-oven-explodes":
			PatientManager.instance.rainParticles.loop = false;
			DarkTonic.MasterAudio.MasterAudio.FadeOutAllOfSound ("cs-a5-rainstorm", 2.5f);
			ShakerManager.instance.Shake (1.8f, 3, 2.5f, 5f);
			break;

		case "cs-a4a5-oceanbeaktown-anchor-clasp":
			ShakerManager.instance.Shake (1.5f, 2.5f, 1.5f, 1.5f);
			break;

		case "cs-a4a5-oceanbeaktown-emerged":
			ShakerManager.instance.Shake (1.5f, 2.5f, 1.5f, 1.5f);
			break;

		case "cs-a5-lightning":
			ShakerManager.instance.Shake (0.7f, 3.8f, 0.3f, 0.3f);
				// Sets the mode only when it is not already "up".
				if (QuackBGScript.instance.lightningMode != "up") {
					QuackBGScript.instance.lightningMode = "up";
				}
			break;

		case "cs-a3-panaceatheft-gas":
			// This event contains "cs-", so its own sound has already played; this call adds the
			// ambient sound.
			DarkTonic.MasterAudio.MasterAudio.PlaySound ("cs-a3-panaceatheft-ambient");
			break;

		case "cs-a4a4-magmaocean-train-sky-breakthrough":
				ShakerManager.instance.Shake (2f, 0.5f, 6f, 6f);
			break;

		default:
			break;
		}


	}



	void OnDestroy () {
		skelAnim.state.Event -= AnimationEventListener;
	}
}
