/*
 * Drives the act-five boss atmosphere. A coroutine tints the two background sprites from white
 * toward targetColor, darkens a vignette and starts a pulsing vintage filter, while Update eases
 * that tint and a gamma-based lightning flash set through lightningMode. StartQuackBG runs the
 * full sequence: it plays the comet window transition and then waits until WindowManager's
 * "darken-room" event clears waitForDarken. StartQuackBGFast applies the same look after three
 * frames without waiting. Other managers reach it through the static instance set in Awake, and
 * ResetQuackBG switches the filter loop off and returns the sprites to white.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Colorful;

public class QuackBGScript : MonoBehaviour {

	#region "Variables"
	[HideInInspector]
	public static QuackBGScript instance;
	public SpriteRenderer bg;
	public SpriteRenderer bgback;
	public Color targetColor;
	public ContrastVignette vignette1;
	public ContrastVignette vignette2;

	/// <summary>
	/// Progress of the tint from 0 to 1. At 0.25 per second the white-to-target lerp takes four
	/// seconds.
	/// </summary>
	private float time;
	private bool transitionActive;
	/// <summary>
	/// Set only while QuackBGRoutine runs up to its filter setup, so StartQuackBG ignores calls
	/// during that part. StartQuackBGFast does not check it.
	/// </summary>
	private bool routineActive;

	public BrightnessContrastGamma bcg;
    [HideInInspector]
    public string lightningMode = string.Empty;
    public bool bossVintageFilterOn;
    public VintageFast bossVintageFilter;
    /// <summary>
    /// Guards StartVintageFilterControls so only one oscillation coroutine runs at a time; it is
    /// cleared once the filter has faded to zero.
    /// </summary>
    private bool vintageFilterActive;
    /// <summary>
    /// Starts true and is cleared by WindowManager on the "darken-room" animation event, which
    /// releases QuackBGRoutine from its wait loop.
    /// </summary>
    public bool waitForDarken = true;

	#endregion

	private void Awake() {
		instance = this;
	}    

	#region "Start"
	private void Start () {
		
	}   
	#endregion

	#region "Update"
	private void Update () {

		if(transitionActive == true && bg.color != targetColor) {
			// Both sprites are lerped from white rather than from their current colour, so each
			// tint starts from white.
			bg.color = Color.Lerp(Color.white, targetColor, time);
			bgback.color = bg.color;
			time += Time.deltaTime * 0.25f;
			if(time >= 1) {
				time = 0;
				transitionActive = false;
			}
		}

		// Setting lightningMode to "up" runs one flash. Gamma climbs at 0.7 per second to 1.25,
		// then the mode becomes "down" and gamma falls at 0.4 per second back to 1 before the mode
		// is cleared. Starting from gamma 1, the rise takes about 0.36 s and the fall about 0.63
		// s.
		if(this.lightningMode == "up" ) {
			if(this.bcg.enabled == false) {
                this.bcg.enabled = true;
            }
			if(this.bcg.Gamma < 1.25f) {
				this.bcg.Gamma += Time.deltaTime * 0.7f;
				
			}
			// Clamps the overshoot from the last frame step and hands over to the falling phase on
			// the next frame.
			if(this.bcg.Gamma >= 1.25f) {
				this.bcg.Gamma = 1.25f;
				this.lightningMode = "down";
			}
		}
		else if(this.lightningMode == "down" ) {
			if(this.bcg.enabled == false) {
                this.bcg.enabled = true;
            }
			if(this.bcg.Gamma > 1f) {
				this.bcg.Gamma -= Time.deltaTime * 0.4f;
				
			}
			 if(this.bcg.Gamma <= 1f) {
				this.bcg.Gamma = 1f;
				this.lightningMode = string.Empty;
			}
		}
	}
	#endregion

	#region "Other functions"
	public void StartQuackBG() {
        
        if (this.routineActive == false) {
            StartCoroutine(QuackBGRoutine());     
        }
    }

	public void StartQuackBGFast() {
        
        StartCoroutine(QuackBGRoutineFast());     
    }
	#endregion

    #region "Enumerators"
    /// <summary>
    /// Skips the comet transition and the darken wait, so the boss look appears almost at once. The
    /// three end-of-frame waits delay the setup by three frames.
    /// </summary>
    IEnumerator QuackBGRoutineFast() {


		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		StartCoroutine(BossQuackVignetteStart());
		PatientManager.instance.ledgerSkel.state.SetAnimation(5, "tint-act-5-bosses", false);
		PatientManager.instance.patientSheetSkel.state.SetAnimation(5, "tint-act-5-bosses", false);
		
		WindowManager.instance.windowSkel.state.SetAnimation(25, "act-5-lightning-loop", true);
        transitionActive = true; 
		StartVintageFilterControls(0.4f, 0.25f);
		PatientManager.instance.rainParticles.emit = true;
		DarkTonic.MasterAudio.MasterAudio.PlaySound("cs-a5-rainstorm");
		PatientManager.instance.ChangeCompartmentStyleBosses();
		
    }
    IEnumerator QuackBGRoutine() {   
        this.routineActive = true;
		PatientManager.instance.ledgerSkel.state.SetAnimation(5, "tint-act-5-bosses", false);
		PatientManager.instance.patientSheetSkel.state.SetAnimation(5, "tint-act-5-bosses", false);
		// TransitionEndRoutine in WindowManager clears this when the comet transition finishes.
		PatientManager.instance.waitingForEndTransition = true;
        WindowManager.instance.CometTransition();
		WindowManager.instance.windowSkel.state.SetAnimation(25, "act-5-lightning-loop", true);

        yield return new WaitForSeconds(0.25f);
        DarkTonic.MasterAudio.MasterAudio.TriggerPlaylistClip("outro-ambient");
        // Polls once per frame until the "darken-room" event sets waitForDarken to false.
        while(this.waitForDarken == true) {
			yield return new WaitForEndOfFrame();
		}  
		
		StartCoroutine(BossQuackVignetteStart());
		
		StartVintageFilterControls(0.4f, 0.25f);
        transitionActive = true; 
		PatientManager.instance.rainParticles.emit = true;
		DarkTonic.MasterAudio.MasterAudio.PlaySound("cs-a5-rainstorm");
		PatientManager.instance.ChangeCompartmentStyleBosses();
		BlockManager.instance.StopBreak();

		// Cleared before the trailing waits, so StartQuackBG can start a new run during the six
		// seconds that follow.
		this.routineActive = false;
        // Three seconds after the room darkens the candle appears, and three seconds after that
        // the boss playlist clip starts.
        yield return new WaitForSeconds(3); 
        PatientManager.instance.candleSpriteRenderer.enabled = true;
        HealthManager.instance.ExtendCandleHolder();
		yield return new WaitForSeconds(3);
		DarkTonic.MasterAudio.MasterAudio.TriggerPlaylistClip("boss-quacks-act-1");
       
        
    }
	#endregion

	#region "Filters"
	public void StartLastQuackFX() {
		StartCoroutine(LastQuackFX());
	}
	/// <summary>
	/// Fades vignette1 in over 1.4 s. Darkness rises 26 per second and is capped at 30, which it
	/// reaches after about 1.15 s (26 × 1.15 ≈ 30); it then holds until the loop ends.
	/// </summary>
	IEnumerator BossQuackVignetteStart() {
		this.vignette1.enabled = true;
		
		float darkness = 0;
		float delta = 0;
		this.vignette1.Darkness = darkness;
		yield return new WaitForEndOfFrame();

		while(delta < 1.4f) {
			darkness += Time.deltaTime * 26;
			if(darkness >= 30) {
				darkness = 30;
			}
			this.vignette1.Darkness = darkness;
			delta += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
	}
	/// <summary>
	/// Runs two timed phases on vignette2, starting from its current settings: six seconds of
	/// build-up, then 3.5 s of release, after which the vignette is disabled. The release phase
	/// does not touch Center.x, so the centre stays where the build-up left it.
	/// </summary>
	IEnumerator LastQuackFX() {
		this.vignette2.enabled = true;
		
		float centerX = this.vignette2.Center.x;
		float sharpness = this.vignette2.Sharpness;
		float darkness = this.vignette2.Darkness;
		float contrast = this.vignette2.Contrast;
		float delta = 0;
		this.vignette2.Center.x = centerX;
		this.vignette2.Sharpness = sharpness;
		this.vignette2.Darkness = darkness;
		this.vignette2.Contrast = contrast;

		while(delta < 6) {
			// For the first two seconds the centre slides left at 0.43 per second, down to -0.18.
			// After that it slides right at 0.23 per second, up to 0.53.
			if(delta < 2) {
				centerX -= Time.deltaTime * 0.43f;
				if(centerX < -0.18f) {
					centerX = -0.18f;
				}
			}
			else {
				centerX += Time.deltaTime * 0.23f;
				if(centerX > 0.53f) {
					centerX = 0.53f;
				}
			}

			
			sharpness += Time.deltaTime * 10;
			// Sharpness is capped at -52.6, so a starting value above that jumps straight to
			// -52.6.
			if(sharpness >= -52.6f) {
				sharpness = -52.6f;
			}

			// Darkness and contrast both climb 20 per second. Starting from zero, darkness hits
			// its cap of 80 after four seconds, and contrast reaches 120 only at the six-second
			// mark.
			darkness += Time.deltaTime * 20;
			if(darkness >= 80) {
				darkness = 80;
			}

			contrast += Time.deltaTime * 20;
			if(contrast >= 120) {
				contrast = 120;
			}
			
			this.vignette2.Center.x = centerX;
			this.vignette2.Sharpness = sharpness;
			this.vignette2.Darkness = darkness;
			this.vignette2.Contrast = contrast;
			delta += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		delta = 3.5f;
		// In the release phase sharpness rises 30 per second to 0, while darkness and contrast
		// fall 50 per second to 0. Darkness at 80 is gone after 1.6 s and contrast at 120 after
		// 2.4 s, both inside the 3.5 s.
		while(delta > 0) {
			sharpness += Time.deltaTime * 30;
			if(sharpness >= 0) {
				sharpness = 0;
			}

			darkness -= Time.deltaTime * 50;
			if(darkness <= 0) {
				darkness = 0;
			}

			contrast -= Time.deltaTime * 50;
			if(contrast <= 0) {
				contrast = 0;
			}
			
			
			this.vignette2.Sharpness = sharpness;
			this.vignette2.Darkness = darkness;
			this.vignette2.Contrast = contrast;
			delta -= Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}


		this.vignette2.enabled = false;
	}
	/// <summary>
	/// Current oscillation bounds, overwritten with the arguments each time VintageFilterControls
	/// starts.
	/// </summary>
	float max = 0.4f;
	float min = 0.25f;
	/// <summary>
	/// The arguments are ignored while a filter loop is already running, because no new coroutine
	/// starts.
	/// </summary>
	public void StartVintageFilterControls(float maxf, float minf) {
		if(this.vintageFilterActive == false) {
			StartCoroutine(VintageFilterControls(maxf, minf));
		}
	}
	/// <summary>
	/// Moves the filter Amount up to max and down to min, each frame at a random rate between 0.05
	/// and 0.1 per second. bossVintageFilterOn is checked only after a full up-and-down cycle, so
	/// switching it off lets the current cycle finish. The Amount then fades at 0.2 per second to
	/// zero and the filter is disabled.
	/// </summary>
	IEnumerator VintageFilterControls(float maxf, float minf) {
		this.vintageFilterActive = true;
		this.bossVintageFilterOn = true;
		this.bossVintageFilter.enabled = true;
		bool up = true;
		max = maxf;
		min = minf;
		while(this.bossVintageFilterOn == true) {
			while(up == true) {
				this.bossVintageFilter.Amount += Time.deltaTime * UnityEngine.Random.Range(0.05f, 0.1f);
				if(this.bossVintageFilter.Amount >= this.max) {
					up = false;
				}
				yield return new WaitForEndOfFrame();
			}

			while(up == false) {
				this.bossVintageFilter.Amount -= Time.deltaTime * UnityEngine.Random.Range(0.05f, 0.1f);
				if(this.bossVintageFilter.Amount <= this.min) {
					up = true;
				}
				yield return new WaitForEndOfFrame();
			}
		}

		bool resetAndTurnOff = true;
		while(resetAndTurnOff == true) {
			this.bossVintageFilter.Amount -= Time.deltaTime * 0.2f;
			yield return new WaitForEndOfFrame();
			if(this.bossVintageFilter.Amount <= 0) {
				resetAndTurnOff = false;
				this.bossVintageFilter.enabled = false;
				
			}
		}
		this.vintageFilterActive = false;

	}
	#endregion

	#region "Other"
    /// <summary>
    /// Clearing bossVintageFilterOn makes the running filter loop fade out, while the sprites
    /// return to white at once.
    /// </summary>
    public void ResetQuackBG() {
        this.bossVintageFilterOn = false;
        this.bg.color = Color.white;
        this.bgback.color = Color.white;
    }
	#endregion
}
