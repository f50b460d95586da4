/*
 * Shows a full-screen overlay with a background, an optional sprite, Spine animation and text,
 * chosen from overlayObjects by the button ID that an OverlayButton passes in. StartOverlay and
 * StopOverlay each run a coroutine that moves overlayStatus through its phases, so only one
 * overlay shows at a time and a new one cannot start until the last has fully closed. Opening and
 * closing also drive the ledger animations and release the edible or IK manager's waitingForLedger
 * flag. Once activated, any left mouse click closes the overlay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Spine.Unity;
using TMPro;
using UnityEngine;

public class OverlayManager : MonoBehaviour
{
	[Serializable]
	public class OverlayObject
	{
		public string buttonID;

		// OVERLAY IMAGE
		public Sprite image;
		public Vector2 imageOffset = Vector2.zero; // Positive X moves image right
		public Vector2 imageScale = Vector2.one;
		public Color imageTint = Color.white;

		// OVERLAY SPINE
		public SkeletonAnimation spine;
		public Vector2 spineOffset = Vector2.zero; // Positive X moves overlay right

		// OVERLAY TEXT
		public string text;
		public float textSize = 0.4f; // fontSize
		public Vector2 textOffset = Vector2.zero; // Positive X moves text right
		public Color textColor = Color.white;
		public TextAlignment textAlignment;
	}

	public enum TextAlignment
	{
		Left,
		Center,
		Right,
	}

	public List<OverlayObject> overlayObjects = new List<OverlayObject>();

	// phase of the overlay
	[HideInInspector] public string overlayStatus = "inactive"; // -- inactive -> activating -> activated -> deactivating -> inactive --

	/// <summary>
	/// The entry currently shown; the start routine sets it and the close routine clears it 0.4 s
	/// into closing.
	/// </summary>
	private OverlayManager.OverlayObject overlay = null;

	// overlay object references
	private EdibleManager edibleManager;
	private BirdManager birdManager;
	private IKManager ikManager;

	// assigned from script on overlay bg
	[HideInInspector] public SpriteRenderer overlayImageRenderer;
	[HideInInspector] public SpriteFader overlayImageFader;
	[HideInInspector] public SpriteFader overlayBGFader;
	[HideInInspector] public TextMeshProUGUI overlayText;
	[HideInInspector] public SpriteFader overlayTextFader;

	// assigned from script on ledger object
	[HideInInspector] public SkeletonAnimation ledgerSkel;
	[HideInInspector] public Collider2D ledgerButtonColl;

	[HideInInspector] public static OverlayManager instance;

	/// <summary>
	/// Set by SetAlmanachNewspaperBool before each StartOverlay. It picks the background sorting
	/// order and the birdletter behaviour.
	/// </summary>
	bool isAlmanachNewspaperButton;

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		edibleManager = EdibleManager.instance;
		ikManager = IKManager.instance;
		birdManager = BirdManager.instance;
	}

	private void Update()
	{
		// Status only turns activated 0.4 s after starting, so clicks in that window are ignored.
		if (Input.GetMouseButtonDown(0) && overlayStatus == "activated")
		{
			StopOverlay();
		}
	}

	public void StartOverlay(string buttonId)
	{
		// Requests made during any other phase are dropped, not queued.
		if (overlayStatus == "inactive")
		{
			StartCoroutine(StartOverlayRoutine(buttonId));
		}
	}

	public void ResetLedger()
	{
		ledgerButtonColl.enabled = false;
		overlayStatus = "inactive";

		// Restoring the setup pose first means no bone or slot keeps a value from an earlier
		// animation. The tint animation name ends in the current act, for example tint-act-2.
		ledgerSkel.skeleton.SetBonesToSetupPose();
		ledgerSkel.skeleton.SetSlotsToSetupPose();

		ledgerSkel.state.SetAnimation(0, "init", false);
		ledgerSkel.state.SetAnimation(0, "tint-act-" + PatientManager.instance.currentAct, false);
	}

	private IEnumerator StartOverlayRoutine(string buttonId)
	{
		overlayStatus = "activating";

		// buttonId must match an entry. The branches below match by substring, so any ID
		// containing edibles, IK or birdletter takes that branch.
		overlay = overlayObjects.Find((o) => o.buttonID == buttonId);

		if (overlay.buttonID.Contains("edibles"))
		{
			MasterAudio.PlaySound("ledger-book-pressed");
			ledgerSkel.state.SetAnimation(10, "select-edibles", false);
			// A short pause between the ledger select animation and the overlay fade.
			yield return new WaitForSeconds(0.05f);
		}
		else if (overlay.buttonID.Contains("IK"))
		{
			MasterAudio.PlaySound("ledger-book-pressed");
			ledgerSkel.state.SetAnimation(10, "select-ik", false);
			yield return new WaitForSeconds(0.05f);
		}
		else if (overlay.buttonID.Contains("birdletter"))
		{
			if (!isAlmanachNewspaperButton)
			{
				birdManager.LetterOpened();
			}
			else
			{
				MasterAudio.PlaySound("bird-paper");
			}
		}

		if (isAlmanachNewspaperButton)
		{
			// The newspaper overlay's background draws at sorting order 0, and other overlays draw
			// at -501.
			overlayBGFader.GetComponent<SpriteRenderer>().sortingOrder = 0;
		}
		else
		{
			overlayBGFader.GetComponent<SpriteRenderer>().sortingOrder = -501;
		}

		overlayBGFader.FadeIn(2.5f);

		if (overlay.image != null)
		{
			overlayImageRenderer.sprite = overlay.image;
			overlayImageRenderer.transform.localPosition = overlay.imageOffset;
			overlayImageRenderer.transform.localScale = overlay.imageScale;
			overlayImageRenderer.color = overlay.imageTint;

			overlayImageFader.FadeIn(2.5f);
		}

		if (overlay.spine != null)
		{
			overlay.spine.state.SetAnimation(1, "fade-in", false);
			overlay.spine.transform.localPosition = overlay.spineOffset;
		}

		// Text starts fully transparent in the entry's color, so it stays hidden when the entry
		// has no text; only the fader makes it visible.
		Color fadedColor = new Color(overlay.textColor.r, overlay.textColor.g, overlay.textColor.b, 0f);
		overlayText.color = fadedColor;

		if (overlay.text != null)
		{
			overlayText.text = overlay.text;

			// Maps the entry's own alignment enum onto the TextMeshPro alignment.
			switch (overlay.textAlignment)
			{
				case TextAlignment.Center:
					overlayText.alignment = TextAlignmentOptions.Center;
					break;
				case TextAlignment.Left:
					overlayText.alignment = TextAlignmentOptions.Left;
					break;
				case TextAlignment.Right:
					overlayText.alignment = TextAlignmentOptions.Right;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			overlayTextFader.FadeIn(2.5f);
		}
		overlayText.fontSize = overlay.textSize;
		// Offsets are added to a base margin of 5 on the left and 4 on top. For example,
		// textOffset (1, -2) gives margins (6, 2, 5, 0).
		overlayText.margin = new Vector4(5 + overlay.textOffset.x, 4 + overlay.textOffset.y, 5f, 0);

		yield return new WaitForSeconds(0.4f);

		overlayStatus = "activated";
	}

	public void StopOverlay()
	{
		if (overlayStatus != "activated")
		{
			return;
		}

		overlayStatus = "deactivating";
		StartCoroutine(StopOverlayRoutine());
	}

	public void DeactivateLedger()
	{
		// The edible check comes first: while the edible challenge is active or ledger-out, the IK
		// branch is never reached, even when useLedger is false.
		if (edibleManager.edibleChallengeStatus == "active" || edibleManager.edibleChallengeStatus == "ledger-out")
		{
			if (edibleManager.useLedger)
			{
				ledgerButtonColl.enabled = false;
				ledgerSkel.state.SetAnimation(10, "deactivate", false);
			}
		}
		else if (ikManager.ikChallengeStatus == "active" || ikManager.ikChallengeStatus == "ledger-out")
		{
			ledgerButtonColl.enabled = false;
			ledgerSkel.state.SetAnimation(10, "deactivate", false);
		}
	}

	public void SetAlmanachNewspaperBool(bool b)
	{
		isAlmanachNewspaperButton = b;
	}

	private IEnumerator StopOverlayRoutine()
	{
		overlayBGFader.FadeOut(2.5f);

		if (overlay.image != null)
		{
			overlayImageFader.FadeOut(2.5f);
		}
		if (overlay.spine != null)
		{
			overlay.spine.state.SetAnimation(1, "fade-out", false);
		}

		if (overlay.text != null)
		{
			overlayTextFader.FadeOut(2.5f);
		}

		// Clearing waitingForLedger here lets the waiting edible or IK challenge routine continue.
		if (overlay.buttonID.Contains("edibles"))
		{
			edibleManager.waitingForLedger = false;
			ledgerSkel.state.SetAnimation(11, "deselect-edibles", false);
		}
		else if (overlay.buttonID.Contains("IK"))
		{
			ikManager.waitingForLedger = false;
			ledgerSkel.state.SetAnimation(11, "deselect-ik", false);
		}
		else if (overlay.buttonID.Contains("birdletter"))
		{
			if (!isAlmanachNewspaperButton)
			{
				birdManager.LetterClosed();
			}
		}

		// PlayMaker state machines listening for overlay-closed react as the fade starts, not
		// after it ends.
		PlayMakerFSM.BroadcastEvent("overlay-closed");

		// Status stays deactivating for 0.4 s, so StartOverlay calls in that window are dropped.
		yield return new WaitForSeconds(0.4f);
		overlay = null;
		overlayStatus = "inactive";
	}
}
