/*
 * Runs the candle that times a patient's treatment. StartTreatment may wait for the glow button,
 * then marks the patient "ready" and lights the candle if the stein is present. While the candle
 * is lit, Update burns wax each frame and ends the treatment once the patient leaves "ready".
 * SetWax clamps the wax, scales the candle sprite and switches the soul flicker. At zero wax it
 * triggers PatientDeath, which notifies the block, needle and patient managers.
 */
using UnityEngine;
using System.Collections;
using Spine.Unity;
using Colorful;

public class HealthManager : MonoBehaviour {

	public enum SteinStatus { noStein, steinDamaged }

	[HideInInspector]
	public static HealthManager instance;

	public SkeletonAnimation steinSkel;
	public Collider2D glowButtonColl;
	public SteinStatus steinStatus;
	public float wax = maxWax;
	public float decaySpeed = 1f;
	public bool godMode;
	[HideInInspector]
	public bool glowButtonWaiting, skipGlowButton, forceGlowButton;

	const float maxWax = 100f;
	PatientManager patientManager;
	Transform candle;
	Vector3 candleScale;
	bool candleLit, inDanger;

	void Awake () {
		instance = this;
	}

	void Start () {
		patientManager = PatientManager.instance;
		candle = patientManager.candleSpriteRenderer.transform;
		candleScale = candle.localScale;
	}

	void Update () {
		if (candleLit) {
			if (patientManager.patientStatus != "ready") {
				EndTreatment (false);
			} else {
				SetWax (wax - Time.deltaTime * decaySpeed);
			}
		}
	}

	public IEnumerator StartTreatment (bool noCandle) {
		// A candle is needed only when the caller allows one and the stein has arrived;
		// forceGlowButton can still demand the button without a candle.
		bool candleNeeded = !noCandle && steinStatus != SteinStatus.noStein;
		if ((candleNeeded || forceGlowButton) && !skipGlowButton) {
			glowButtonWaiting = true;
			// Yields one frame at a time until PressGlowButton clears the flag or something sets
			// skipGlowButton.
			while (glowButtonWaiting && !skipGlowButton) {
				yield return null;
			}
			glowButtonWaiting = false;
		}
		skipGlowButton = false;
		forceGlowButton = false;
		patientManager.patientStatus = "ready";
		if (candleNeeded && !candleLit) {
			candleLit = true;
			patientManager.SetSoulFlicker ("normal", false);
		}
	}

	// Called by the glow button's FSM when the player clicks it.
	public void PressGlowButton () {
		glowButtonWaiting = false;
	}

	public void ModifyWax (float amount) {
		// Damage and collected wax only count while the candle burns; a negative amount also
		// clears the no-damage record.
		if (candleLit) {
			if (amount < 0f) {
				SavegameSystem.instance.noDamage = false;
				patientManager.SetSoulPain (false);
			}
			SetWax (wax + amount);
		}
	}

	public void CollectWax (GameObject drop, float amount) {
		ModifyWax (amount);
	}

	void SetWax (float value) {
		// With godMode the floor is 1, so wax never reaches 0 and death cannot fire; e.g. wax 0.5
		// minus 2 clamps to 1.
		wax = Mathf.Clamp (value, godMode ? 1f : 0f, maxWax);
		candle.localScale = new Vector3 (candleScale.x, candleScale.y * wax / maxWax, candleScale.z);
		if (wax <= 0f) {
			PatientDeath ();
		} else if (inDanger != wax < maxWax / 4f) {
			inDanger = !inDanger;
			patientManager.SetSoulFlicker (inDanger ? "danger" : "normal", false);
		}
	}

	void PatientDeath () {
		EndTreatment (true);
		SavegameSystem.instance.noDeaths = false;
		AnalyticsMachine.TrackPlayerDeath ();
		patientManager.patientStatus = "dead";
		BlockManager.instance.PatientDeath ();
		NeedleSystem.instance.PatientDeath ();
		patientManager.PatientDeath ();
	}

	void EndTreatment (bool death) {
		candleLit = false;
		inDanger = false;
		glowButtonWaiting = skipGlowButton = forceGlowButton = false;
		patientManager.SetSoulFlicker ("normal", death);
		SteinAction ("retract-candle-holder");
	}

	public void ExtendCandleHolder () {
		patientManager.candleSpriteRenderer.enabled = true;
		SetWax (maxWax);
		SteinAction ("extend-candle-holder");
	}

	public void SteinInit () {
		bool steinArrives = patientManager.currentAct == 1 && BlockManager.instance.recipeList.Exists (r => r.blocks.Exists (b => b.configParts.Contains ("stein-intro")));
		steinStatus = steinArrives ? SteinStatus.noStein : SteinStatus.steinDamaged;
		if (!steinArrives) {
			steinSkel.state.SetAnimation (0, "idle-healthy-1", true);
		}
	}

	// "stein-transmission-start" plays stein's "transmission-start", as the "stein-..." events of PatientManager do.
	public void SteinAction (string action) {
		if (steinStatus != SteinStatus.noStein) {
			steinSkel.state.SetAnimation (10, action.Replace ("stein-", string.Empty), false);
		}
	}

	public void StartQuackGloomFX () {
		// Stopping by name first keeps an older fade from fighting the new one over the vignette.
		StopCoroutine ("QuackGloomFX");
		StartCoroutine ("QuackGloomFX", 30f);
	}

	public void StopQuackGloomFX () {
		StopCoroutine ("QuackGloomFX");
		StartCoroutine ("QuackGloomFX", 0f);
	}

	IEnumerator QuackGloomFX (float darkness) {
		ContrastVignette vignette = QuackBGScript.instance.vignette1;
		vignette.enabled = true;
		float start = vignette.Darkness;
		// Lerps over roughly one second of frames from the current darkness to the target, then
		// snaps to the exact value.
		for (float time = 0f; time < 1f; time += Time.deltaTime) {
			vignette.Darkness = Mathf.Lerp (start, darkness, time);
			yield return null;
		}
		vignette.Darkness = darkness;
		vignette.enabled = darkness > 0f;
	}
}
