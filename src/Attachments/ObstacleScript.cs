/*
 * Drives an obstacle's damage, petrification and cure. DealDamage costs 5 wax while the patient is
 * ready. PetrifyObstacle and CureObstacle start a fade in Update that untags the obstacle and
 * lowers petrificationLevel to 0, and LateUpdate pushes the fade to the renderer through a
 * property block. When the fade ends, an attached Hyperlink is activated and the
 * after-petrification animation plays. ClickOnObstacle forwards clicks only after that point, and
 * finishing the cured animation destroys the object.
 */
using UnityEngine;
using Spine.Unity;
using System.Collections;
using DarkTonic.MasterAudio;
using Spine;

public class ObstacleScript : MonoBehaviour 
{
	private HealthManager healthManager;
	public SkeletonAnimation skel;
	public string idleAnimation;
	public GameObject parentSymptom;
	private PatientManager patientManager;
	private MaterialPropertyBlock matPropertyBlock;
	private bool petrificationIsActive = false;
	private bool timeSlowIsActive = false;
	private Renderer rend;
	private bool updateRenderer;
	private bool isActivePetrifier = false;

	public string damageAnimation = "damage";
	public int damageAnimationTrack = 1;
	public string afterPetrificationAnimation;
	public bool disableColliderOnCured = true;
	public bool unparentOnCured = true;
	public string damageSound = string.Empty;




	/// <summary>
	/// Falls from 1 to 0 at 2 per second, so a full fade takes 0.5 seconds. It is never reset to 1,
	/// so any later fade ends on its first frame.
	/// </summary>
	private float petrificationLevel = 1; //0 = fully petrified

	void Start()
	{
		healthManager = HealthManager.instance;
		patientManager = PatientManager.instance;

		if (skel != null) 
		{
			rend = skel.GetComponent<Renderer> ();
		}

		matPropertyBlock = new MaterialPropertyBlock ();


		if (idleAnimation != string.Empty) 
		{
			skel.state.SetAnimation (0, idleAnimation, true);
		}

		if (skel != null) 
		{
			skel.state.Complete += AnimationCompleteListener;
		}
	}


	void OnDestroy()
	{
		if (skel != null) 
		{
			skel.state.Complete -= AnimationCompleteListener;
		}
	}



	public void DealDamage()
	{
		if(damageSound != string.Empty)
			MasterAudio.PlaySound (damageSound);

		if (patientManager.patientStatus != "ready")
			return;

		// When a parent symptom is set, its layer decides whether wax is lost; otherwise this
		// object's own layer decides.
		if (parentSymptom != null)
		{
			if (gameObject != null && parentSymptom.gameObject.layer != 8)
			{
				if(damageAnimation != string.Empty)
					skel.state.SetAnimation (damageAnimationTrack, damageAnimation, false);

				healthManager.ModifyWax(-5);
			}
		}
		else
		{
			if(gameObject != null && gameObject.layer != 8)
			{
				if(damageAnimation != string.Empty)
					skel.state.SetAnimation (damageAnimationTrack, damageAnimation, false);
				
				healthManager.ModifyWax(-5);
			}
		}
	}


	public void PetrifyObstacle(bool activePetrifier)
	{
		isActivePetrifier = activePetrifier;
		petrificationIsActive = true;
		// timeSlowIsActive lets the fade slow the skeleton along with the level, and lets the end
		// of the fade restore timeScale to 1.
		timeSlowIsActive = true;

		MasterAudio.PlaySound ("obstacle-gravel");
	}
		


	void Update()
	{
		if (petrificationIsActive) 
		{
			gameObject.tag = "Untagged";
			petrificationLevel -= (Time.deltaTime * 2f);

			if (isActivePetrifier) 
			{
				if (timeSlowIsActive)
				{
					skel.timeScale = petrificationLevel;
				}

				matPropertyBlock.SetFloat ("_Saturation", petrificationLevel);
				// At a level of 0.4, saturation shows 0.4 and brightness 0.65, because brightness
				// never drops below 0.65.
				matPropertyBlock.SetFloat ("_Brightness", Mathf.Clamp (petrificationLevel, 0.65f, 1));

				// Flags the block for LateUpdate, so the renderer is updated only on frames where
				// the values changed.
				updateRenderer = true;
			}


			if (petrificationLevel <= 0) 
			{
				if (GetComponent<Hyperlink> () != null) 
				{
					GetComponent<Hyperlink> ().isActive = true;
				}

				if (timeSlowIsActive)
				{
					// Clearing the tracks drops the slowed animations before the
					// after-petrification animation starts at normal speed.
					skel.state.ClearTracks ();
					skel.timeScale = 1f; timeSlowIsActive = false;
				}

				if (afterPetrificationAnimation != string.Empty)
				{
					skel.state.SetAnimation (0, afterPetrificationAnimation, true);
				}

				petrificationLevel = 0;
				petrificationIsActive = false;
			}
		}
	}



	public void ClickOnObstacle()
	{
		// The tag becomes Untagged only once a fade starts, and petrificationIsActive turns false
		// only when it ends, so clicks go through only on a finished, petrified obstacle.
		if (!petrificationIsActive && tag == "Untagged") 
		{
			// Requires a PlayMaker FSM named object-manager on the skeleton's object.
			PlayMakerFSM.FindFsmOnGameObject (skel.gameObject, "object-manager").SendEvent("clicked");
		}
	}


	void LateUpdate()
	{
		if (updateRenderer) 
		{
			rend.SetPropertyBlock (matPropertyBlock);
			updateRenderer = false;
		}
	}



	public void SpawnDestroyCloud(bool spawnAtMousePos)
	{
		MasterAudio.PlaySound ("obstacle-dust");

		GameObject destroyCloudPrefab = Resources.Load ("obstacles/destroy-cloud", typeof(GameObject)) as GameObject;

		Vector2 spawnPos;

		if (spawnAtMousePos) 
		{
			// The screen point is converted to world space, and assigning it to a Vector2 drops
			// the depth.
			spawnPos = Camera.main.ScreenToWorldPoint (Input.mousePosition);
		} 
		else 
		{
			spawnPos = skel.transform.position;
		}

		GameObject newCloud = Instantiate (destroyCloudPrefab, spawnPos, Quaternion.identity);

		// Only a cloud spawned at the obstacle is parented, so it moves with the obstacle and is
		// destroyed with it.
		if (!spawnAtMousePos) 
		{
			newCloud.transform.SetParent(transform);
		}
	}





	public void CureObstacle()
	{
		if (disableColliderOnCured) 
		{
			GetComponent<Collider2D> ().enabled = false;
		}

		if (unparentOnCured) 
		{
			transform.SetParent (null);
		}

		if (skel != null) 
		{
			isActivePetrifier = true;
			// Reuses the petrification fade to grey the obstacle out while cured plays.
			petrificationIsActive = true;


			skel.timeScale = 1f;
			skel.state.ClearTracks ();
			// When this animation completes, AnimationCompleteListener destroys the object.
			skel.state.SetAnimation (10, "cured", false);

			if(!skel.gameObject.name.Contains("thorn"))
				SpawnDestroyCloud (false);
		} 
		else 
		{
			Debug.LogWarning ("Warning: Obstacle had no skeletonAnimation component.");
		}
	}




	private void AnimationCompleteListener(TrackEntry trackEntry)
	{
		if (trackEntry.IsComplete && trackEntry.Animation.Name == "cured" && gameObject != null) 
		{
			Destroy (gameObject);
		}
	}


	IEnumerator DelayedSelfDestruct(float delay)
	{
		yield return new WaitForSeconds (delay);

		if (gameObject != null) 
		{
			Destroy (gameObject);
		}
	}
}
