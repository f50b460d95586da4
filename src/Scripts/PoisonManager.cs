/*
 * Runs a poison effect on the patient. StartPoison plays a looping sound, turns on the patient's
 * poison visuals and animation, raises the health decay speed to 1.25 and starts PoisonRoutine,
 * which spawns a pearl every 0.5 to 1 seconds. StopPoison undoes each change and stops all
 * coroutines on this component. poisonIsActive makes repeated calls to either method do nothing.
 */
using DarkTonic.MasterAudio;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PoisonManager : MonoBehaviour
{
	[HideInInspector]
	public static PoisonManager instance;

	public List<Transform> attachmentSlots;

	public GameObject poisonPearl;

	private HealthManager healthManager;

	private PatientAnimation patientAnimation;

	private bool poisonIsActive;

	/// <summary>
	/// Private and never changed in this class, so PoisonRoutine keeps looping until StopPoison
	/// stops it.
	/// </summary>
	private bool isPoisonRoutineActive = true;

	private void Awake()
	{
		PoisonManager.instance = this;
	}

	private void Start()
	{
		this.healthManager = HealthManager.instance;
		this.patientAnimation = PatientAnimation.instance;
	}

	public void StartPoison()
	{
		if (!this.poisonIsActive)
		{
			MasterAudio.PlaySound("poison-idle", 1f, null, 0f, null, false, false);
			PatientManager.instance.SetSteinPoisonEffect(true);
			this.patientAnimation.ChangePatientAnimationMode(PatientAnimation.AnimationMode.Poisoned);
			this.healthManager.decaySpeed = 1.25f;
			base.StartCoroutine(this.PoisonRoutine());
			this.poisonIsActive = true;
		}
	}

	public void StopPoison()
	{
		if (this.poisonIsActive)
		{
			MasterAudio.StopAllOfSound("poison-idle");
			PatientManager.instance.SetSteinPoisonEffect(false);
			this.poisonIsActive = false;
			this.patientAnimation.ChangePatientAnimationMode(PatientAnimation.AnimationMode.Normal);
			// Resets the decay speed to 1 rather than to whatever it was before StartPoison.
			this.healthManager.decaySpeed = 1f;
			base.StopAllCoroutines();
		}
	}

	private IEnumerator PoisonRoutine()
	{
		while (this.isPoisonRoutineActive)
		{
			this.SpawnPoisonPearl();
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1f));
		}
		yield break;
	}

	private void SpawnPoisonPearl()
	{
		// Shuffling the list in place and using element 0 puts each pearl on a random slot. At
		// least one slot is needed, and it must carry a SymptomAttachmentSlot.
		this.attachmentSlots.Shuffle<Transform>();
		GameObject pearl = UnityEngine.Object.Instantiate<GameObject>(this.poisonPearl, this.attachmentSlots[0].position, Quaternion.identity, null);
		// One above the slot's sorting order, so the pearl draws on top of the slot.
		pearl.GetComponent<Renderer>().sortingOrder = this.attachmentSlots[0].GetComponent<SymptomAttachmentSlot>().sortingOrder + 1;
		pearl.transform.localRotation = Quaternion.identity;
	}
}
