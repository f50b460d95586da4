/*
 * Drives a clickable button that opens an OverlayManager overlay by its buttonID. When marked as
 * an eye, it also follows its parent, fades in when the hand tool's cursor comes near and fades
 * out when the cursor leaves, and shows a hover animation while the hand collider touches it.
 * Update reads the shared overlayStatus, so the eye stays hidden while an overlay is activating or
 * activated, and plays the parent's close animation once that overlay has ended. Spine track 0
 * carries the fade animations and track 1 the hover ones.
 */
using Spine.Unity;
using UnityEngine;

public class OverlayButton : MonoBehaviour
{
	public string buttonID;

	public bool isEye;
	[AdvancedInspector.Inspect("IsEye")]
	public string eyeOverlayOpenAnim;
	[AdvancedInspector.Inspect("IsEye")]
	public string eyeOverlayCloseAnim;
	[AdvancedInspector.Inspect("IsEye")]
	public Transform centerPoint;
	[AdvancedInspector.Inspect("IsEye")]
	public Vector3 centerPointOffset;

	public bool isAlmanachNewspaperButton;

	public bool eyeButtonEnabled = true;

	public string customSoundOnClick = string.Empty;

	private OverlayManager overlayManager;
	private WunderTool wunderTool;

	private bool isVisible;
	private bool isHover;
	private bool isHoverAnim;
	private bool isOpened;

	private SkeletonAnimation eyeSkel;
	private Collider2D coll;

	private PickableObject parentPickable;

	private bool IsEye()
	{
		return isEye;
	}

	void Start()
	{
		overlayManager = OverlayManager.instance;
		wunderTool = WunderTool.instance;

		if (isEye)
		{
			eyeSkel = GetComponent<SkeletonAnimation>();

			coll = GetComponent<Collider2D>();
			// The eye collider starts off, so the eye cannot be hovered or clicked until it fades
			// in.
			coll.enabled = false;

			// The parent must carry a PickableObject, because Update reads its isPicked every
			// frame.
			parentPickable = transform.parent.GetComponent<PickableObject>();
		}
	}

	/// <summary>
	/// Hides the eye at once and stops Update from acting until ReEnableEyeButton is called. It
	/// uses coll and eyeSkel, which Start only fetches on eye buttons.
	/// </summary>
	public void DisableEyeButton()
	{
		eyeButtonEnabled = false;

		// With both timers at zero, the eye needs a full 0.6 s hidden after re-enabling before it
		// can show again.
		fadeInTimer = 0;
		fadeOutTimer = 0;

		coll.enabled = false;

		isOpened = false;
		isHover = false;

		if (isVisible)
		{
			isVisible = false;
			eyeSkel.state.SetAnimation(0, "fade-out", false);
		}

		if (isHoverAnim)
		{
			isHoverAnim = false;
			eyeSkel.state.SetAnimation(1, "hover-stop", false);
		}
	}

	public void ReEnableEyeButton()
	{
		eyeButtonEnabled = true;
	}

	private float fadeOutTimer;
	private float fadeInTimer;

	void Update()
	{
		if (eyeButtonEnabled)
		{
			if (isEye)
			{
				// Rotation is reset every frame so the eye stays upright when its parent turns.
				transform.rotation = Quaternion.identity;

				if (centerPoint == null)
				{
					centerPoint = transform.parent;
				}

				transform.position = centerPoint.position + centerPointOffset;

				if (!parentPickable.isPicked && overlayManager.overlayStatus != "activating" && overlayManager.overlayStatus != "activated")
				{
					// The exact comparisons work because the timers below are clamped to exactly
					// 0.6 and 0.8. So the eye can only appear after 0.6 s hidden and only
					// disappear after 0.8 s shown. Showing needs the cursor within 1.3 units of
					// the parent and hiding needs it beyond 1.4, so at about 1.35 units the eye
					// keeps its current state.
					if (wunderTool.currentTool == "hand" && fadeInTimer == 0.6f && !isVisible && Vector2.Distance(Camera.main.ScreenToWorldPoint(Input.mousePosition), transform.parent.position) < 1.3f)
					{
						isVisible = true;
						eyeSkel.state.SetAnimation(0, "fade-in", false);
						coll.enabled = true;
						fadeOutTimer = 0f;
					}
					else if (fadeOutTimer == 0.8f && isVisible && Vector2.Distance(Camera.main.ScreenToWorldPoint(Input.mousePosition), transform.parent.position) > 1.4f)
					{
						isVisible = false;
						eyeSkel.state.SetAnimation(0, "fade-out", false);
						fadeInTimer = 0f;
						coll.enabled = false;
						if (isHoverAnim)
						{
							isHoverAnim = false;
							eyeSkel.state.SetAnimation(1, "hover-stop", false);
						}
					}
				}

				// Counts hidden time up to 0.6 s. For example, with 0.016 s frames it clamps after
				// about 38 frames.
				if (!isVisible && fadeInTimer < 0.6f)
				{
					fadeInTimer += Time.deltaTime;
					if (fadeInTimer >= 0.6f)
					{
						fadeInTimer = 0.6f;
					}
				}
				if (isVisible && fadeOutTimer < 0.8f)
				{
					fadeOutTimer += Time.deltaTime;
					if (fadeOutTimer >= 0.8f)
					{
						fadeOutTimer = 0.8f;
					}
				}

				// Picking the parent up hides the eye immediately, without waiting for the 0.8 s
				// minimum.
				if (parentPickable.isPicked && isVisible)
				{
					isVisible = false;
					eyeSkel.state.SetAnimation(0, "fade-out", false);
					fadeInTimer = 0;
					coll.enabled = false;
				}

				// Fires once, after the overlay this eye opened has moved on to deactivating or
				// inactive.
				if (isOpened && (overlayManager.overlayStatus != "activated" && overlayManager.overlayStatus != "activating"))
				{
					isOpened = false;
					if (eyeOverlayCloseAnim != string.Empty)
					{
						transform.parent.GetComponent<SkeletonAnimation>().state.SetAnimation(0, eyeOverlayCloseAnim, false);
					}
				}

				if (isVisible)
				{
					// isHover is only set by the trigger callbacks; this turns each change into a
					// single start or stop animation.
					if (isHover && !isHoverAnim)
					{
						isHoverAnim = true;
						eyeSkel.state.SetAnimation(1, "hover-start", false);
					}
					else if (!isHover && isHoverAnim)
					{
						isHoverAnim = false;
						eyeSkel.state.SetAnimation(1, "hover-stop", false);
					}
				}
				else if (!isVisible && isHoverAnim)
				{
					isHoverAnim = false;
					eyeSkel.state.SetAnimation(1, "hover-stop", false);
				}
			}
		}
	}

	public void ClickOverlayButton()
	{
		// Clicks are ignored while the patient manager waits for its end transition.
		if (!PatientManager.instance.waitingForEndTransition)
		{
			if (customSoundOnClick != string.Empty)
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound(customSoundOnClick);
			}

			// The newspaper flag must be set before StartOverlay, because the start routine reads
			// it. StartOverlay does nothing unless the overlay is inactive, but the eye below is
			// still hidden and marked opened.
			overlayManager.SetAlmanachNewspaperBool(isAlmanachNewspaperButton);
			overlayManager.StartOverlay(buttonID);
			if (isEye)
			{
				isVisible = false;
				eyeSkel.state.SetAnimation(0, "fade-out", false);
				fadeInTimer = 0f;
				if (isHoverAnim)
				{
					isHoverAnim = false;
					eyeSkel.state.SetAnimation(1, "hover-stop", false);
				}
				coll.enabled = false;

				isOpened = true;
				if (eyeOverlayOpenAnim != string.Empty)
				{
					transform.parent.GetComponent<SkeletonAnimation>().state.SetAnimation(0, eyeOverlayOpenAnim, false);
				}
			}
		}
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		// Only colliders tagged hand count as hovering.
		if (collision.tag == "hand")
		{
			if (!isHover)
				isHover = true;
		}
	}
	private void OnTriggerExit2D(Collider2D collision)
	{
		if (collision.tag == "hand")
		{
			if (isHover)
				isHover = false;
		}
	}
}
