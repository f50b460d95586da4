/*
 * Fades the alpha of the supported component on this object: SpriteRenderer, D2dDestructible, UI
 * Image or TextMeshPro text. For a Particle Playground object, fading out only stops emission.
 * Public methods store the speed, then start a coroutine that waits the delay, reads the current
 * alpha and sets isFading. Update moves alpha each frame. At 0 or 1 it may chain the opposite
 * fade, raise OnFaded, and destroy the object when fadeOutAndDestroy is set. With ignoreTimeScale,
 * the frame step uses real time.
 */
using UnityEngine;
using System.Collections;
using Destructible2D;

public class SpriteFader : MonoBehaviour {

	public float fadeSpeed;
	public float fadeDelay;
	public bool fadeOutAndDestroy;

	SpriteRenderer r;
	D2dDestructible d;
	UnityEngine.UI.Image u;
	TMPro.TextMeshProUGUI t;
	ParticlePlayground.PlaygroundParticlesC p;
	

	float a;
	string isFading = string.Empty;
	public enum FadeModeComponent {
		SpriteRenderer,
		Destructible,
		UiImage,
		Text,
		Particles,
		None
	}
	public FadeModeComponent fadeMode;
	public string fadeOnStart = string.Empty;
	bool inOutLoop;
	bool inOutOnce;
	float pauseWhenFadedOut;
	float pauseWhenFadedIn;
	public bool ignoreTimeScale;
	float lastInterval;
	float delta;

	public delegate void OnFadedEvent(string fadeEvent);
	public event OnFadedEvent OnFaded;

	/// <summary>
	/// The checks run in order and a later match overwrites an earlier one. A SpriteRenderer plus
	/// an Image ends in UiImage mode, and Particles overrides all others.
	/// </summary>
	void Awake () {
		r = GetComponent <SpriteRenderer> ();
		d = GetComponent <D2dDestructible > ();
		u = GetComponent <UnityEngine.UI.Image> ();
		t = GetComponent <TMPro.TextMeshProUGUI> ();
		p = GetComponent <ParticlePlayground.PlaygroundParticlesC> ();
		if (r != null) {
			fadeMode = FadeModeComponent.SpriteRenderer;
		}
		if (d != null) {
			fadeMode = FadeModeComponent.Destructible;
		}
		if (u != null) {
			fadeMode = FadeModeComponent.UiImage;
		}
		if (t != null) {
			fadeMode = FadeModeComponent.Text;
		}
		if (p != null) {
			fadeMode = FadeModeComponent.Particles;
		}
		if (r == null && d == null && u == null && t == null && p == null) {
			fadeMode = FadeModeComponent.None;
		}
	}

	void Start () {
		// "out" enables the renderer so the fade starts visible. "in" zeroes alpha on a
		// SpriteRenderer or Destructible first; an Image or Text fades in from its current alpha.
		if (fadeOnStart == "out") {
			if (r != null) {
				r.enabled = true;
			}
			FadeOut (fadeSpeed, fadeDelay);
		} else if (fadeOnStart == "in") {
			if (r != null) {
				r.color = new Color (r.color.r, r.color.g, r.color.b, 0);
			} else if (d != null) {
				d.Color = new Color (d.Color.r, d.Color.g, d.Color.b, 0);
			}
			FadeIn (fadeSpeed, fadeDelay);
		}
	}

	public void FadeOut (float speed, float delay = 0f) {
		if (fadeMode == FadeModeComponent.None) {
			return;
		}
		if (p != null) {
			p.Emit(false);
		} else {
			// Cancels any pending delayed fade so only the latest request takes effect.
			StopAllCoroutines ();
			inOutLoop = false;
			fadeSpeed = speed;
			StartCoroutine (FadeOutRoutine (delay));
		}
	}

	public void FadeOutAndDestroy (float speed, float delay) {
		if (fadeMode == FadeModeComponent.None) {
			Destroy (gameObject);
		}
		if (p != null) {
			p.Emit(false);
		} else {
			inOutLoop = false;
			fadeOutAndDestroy = true;
			fadeSpeed = speed;
			StartCoroutine (FadeOutRoutine (delay));
		}
	}

	public void FadeIn (float speed, float delay = 0f) {
		if (fadeMode == FadeModeComponent.None) {
			return;
		}
		StopAllCoroutines ();
		inOutLoop = false;
		fadeSpeed = speed;
		StartCoroutine (FadeInRoutine (delay));
	}

	/// <summary>
	/// inOutOnce makes the fade-in schedule a single fade-out after fadedInPause.
	/// </summary>
	public void FadeInOut (float speed, float delay, float fadedInPause) {
		if (fadeMode == FadeModeComponent.None) {
			return;
		}
		StopAllCoroutines ();
		inOutLoop = false;
		inOutOnce = true;
		fadeSpeed = speed;
		pauseWhenFadedIn = fadedInPause;
		StartCoroutine (FadeInOutRoutine (delay));
	}

	/// <summary>
	/// Starts fading in at once with no coroutine, then alternates in and out with the given pauses
	/// until another fade call clears inOutLoop.
	/// </summary>
	public void FadeInOutLoop (float speed, float fadedInPause, float fadedOutPause) {
		if (fadeMode == FadeModeComponent.None) {
			return;
		}
		inOutLoop = true;
		SetCurrentAlpha ();
		fadeSpeed = speed;
		pauseWhenFadedIn = fadedInPause;
		pauseWhenFadedOut = fadedOutPause;
		isFading = "in";
	}

	void Update () {

		if (isFading == "in") {
			if (!ignoreTimeScale) {
				a += fadeSpeed * Time.deltaTime;
			} else {
				// Real time is measured from lastInterval, which SetCurrentAlpha resets, so the
				// first step excludes the wait. The step is scaled by 0.6.
				float now = Time.realtimeSinceStartup;
				delta = now - lastInterval;
				lastInterval = now;
				a += fadeSpeed * delta * .6f;
			}
			// At speed 2 with scaled time, a fade from 0 takes 0.5 s. Alpha is clamped before the
			// follow-up fade is chosen.
			if (a >= 1) {
				a = 1;
				isFading = string.Empty;
				if (!inOutLoop) {
					if (!inOutOnce) {
						isFading = string.Empty;
					} else {
						inOutOnce = false;
						StartCoroutine (FadeOutRoutine (pauseWhenFadedIn));
					}
				} else {
					StartCoroutine (FadeOutRoutine (pauseWhenFadedIn));
				}
				if (OnFaded != null) {
					OnFaded ("in");
				}
				// Reaching full alpha also destroys the object when fadeOutAndDestroy is set.
				if (fadeOutAndDestroy) {
					Destroy (gameObject);
				}
			}
			SetNewColor ();
		}

		if (isFading == "out") {
			if (!ignoreTimeScale) {
				a -= fadeSpeed * Time.deltaTime;
			} else {
				float now = Time.realtimeSinceStartup;
				delta = now - lastInterval;
				lastInterval = now;
				a -= fadeSpeed * delta * .6f;
			}
			if (a <= 0) {
				a = 0;
				isFading = string.Empty;
				if (!inOutLoop) {
					isFading = string.Empty;
				} else {
					StartCoroutine (FadeInRoutine (pauseWhenFadedOut));
				}
				if (OnFaded != null) {
					OnFaded ("out");
				}
				if (fadeOutAndDestroy) {
					Destroy (gameObject);
				}
			}
			SetNewColor ();
		}
	}

	/// <summary>
	/// Keeps the component's RGB and writes only alpha. Particles and None modes write nothing.
	/// </summary>
	void SetNewColor () {
		switch (fadeMode) {
			case FadeModeComponent.SpriteRenderer:
				r.color = new Color (r.color.r, r.color.g, r.color.b, a);
			break;
			
			case FadeModeComponent.Destructible:
				d.Color = new Color (d.Color.r, d.Color.g, d.Color.b, a);
			break;

			case FadeModeComponent.UiImage:
				u.color = new Color (u.color.r, u.color.g, u.color.b, a);
			break;

			case FadeModeComponent.Text:
				t.color = new Color (t.color.r, t.color.g, t.color.b, a);
			break;
		}
	}

	/// <summary>
	/// WaitForSeconds counts scaled time, so the delay does not advance while the time scale is
	/// zero, even with ignoreTimeScale.
	/// </summary>
	IEnumerator FadeOutRoutine (float delay) {
		yield return new WaitForSeconds (delay);
		SetCurrentAlpha ();
		isFading = "out";
	}

	IEnumerator FadeInRoutine (float delay) {
		yield return new WaitForSeconds (delay);
		SetCurrentAlpha ();
		isFading = "in";
	}

	IEnumerator FadeInOutRoutine (float delay) {
		yield return new WaitForSeconds (delay);
		SetCurrentAlpha ();
		isFading = "in";
	}
	
	/// <summary>
	/// Resuming from the component's actual alpha lets a fade start midway without a jump. It also
	/// resets the real-time baseline.
	/// </summary>
	void SetCurrentAlpha () {
		lastInterval = Time.realtimeSinceStartup;
		switch (fadeMode) {
			case FadeModeComponent.SpriteRenderer:
				a = r.color.a;
			break;
			
			case FadeModeComponent.Destructible:
				a = d.Color.a;
			break;

			case FadeModeComponent.UiImage:
				a = u.color.a;
			break;

			case FadeModeComponent.Text:
				a = t.color.a;
			break;
		}

	}
}
