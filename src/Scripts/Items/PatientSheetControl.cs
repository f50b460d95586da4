/*
 * Raises the patient sheet once two things have happened, in either order: PatientSheetStart has
 * filled in the current patient's name and occupation, and the patient manager reports the patient
 * as entered. An entering state while the sheet is started lowers it.
 */
using Spine.Unity;
using UnityEngine;
using TMPro;

public class PatientSheetControl : MonoBehaviour
{
	public TextMeshProUGUI psText;
	private bool patientSheetStarted;
	public SkeletonAnimation psSkel;
	private PatientManager patientManager;
	private bool patientHasEntered;
	private SpineAnimationSystem spineAnimationSystem;

	[HideInInspector] public static PatientSheetControl instance;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		patientManager.OnPatientStateChange -= OnPatientStateChangeListener;
	}

	void Start()
	{
		patientManager = PatientManager.instance;

		spineAnimationSystem = GetComponent<SpineAnimationSystem>();

		patientManager.OnPatientStateChange += OnPatientStateChangeListener;
	}

	void Update()
	{
		// Both flags are cleared together, so each start-and-entry pair raises the sheet once.
		// During the epilogue the pair is used up without animating.
		if (patientSheetStarted && patientHasEntered)
		{
			patientHasEntered = false;
			patientSheetStarted = false;
			if (!patientManager.epilogueIsActive)
				spineAnimationSystem.SetAnimation(0, "up", false, 4.5f);
		}
	}

	private void OnPatientStateChangeListener(string state)
	{
		if (state == "entered")
		{
			patientHasEntered = true;
		}
		else if (state == "entering" && patientSheetStarted)
		{
			psSkel.state.SetAnimation(0, "down", false);
		}
	}

	public void PatientSheetStart()
	{
		// Puts the name on the first line and the occupation on the second, each wrapped in its
		// own font tag.
		psText.text = "<font=\"Forje-Bold SDF\">" + patientManager.currentFirstName + " " + patientManager.currentLastName + "</font>" + '\n' + "<font=\"Forje-Italic SDF\">" + patientManager.currentOccupation + "</font>";

		if (!patientSheetStarted)
		{
			patientSheetStarted = true;
		}
	}
}
