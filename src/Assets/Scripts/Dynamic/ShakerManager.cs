/*
 * Shakes the camera through EZCameraShake's CameraShaker. A background loop gives a light shake
 * every three to five seconds, and Shake runs a one-off shake with the given settings. Both skip
 * the shake while the current tool is "needle", and other managers call Shake through the static
 * instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EZCameraShake;

public class ShakerManager : MonoBehaviour {

	#region "Variables"
	private CameraShaker shaker;
	[HideInInspector]
	public static ShakerManager instance;
	public float sMagnitude;
	public float sRoughness;
	public float sFadeInTime;
	public float sFadeOutTime;
	private bool isShaking = true;
	#endregion

	

 	#region "Awake"
	 
	private void Awake() {   
        instance = this;        
    }
	#endregion
	
 	#region "Start"
	void Start () {
		shaker = GetComponent<CameraShaker>();
        // Started by name, so StopCoroutine("ShakeRoutine") can stop it.
        StartCoroutine("ShakeRoutine");
	}
 	#endregion

	#region "Shake routine"
	IEnumerator ShakeRoutine(){
		while(isShaking) {
			float rand = UnityEngine.Random.Range(3f, 5f);
			yield return new WaitForSeconds(rand);
			if(WunderTool.instance.currentTool != "needle") {
				shaker.ShakeOnce (.3f, .2f, .5f, .5f);
			}
		}
		
	}
	#endregion

	#region "Shake the camera"
	public void Shake(float magnitude, float roughness, float fadeInTime, float fadeOutTime){
		if(WunderTool.instance.currentTool != "needle") {
        	shaker.ShakeOnce (magnitude, roughness, fadeInTime, fadeOutTime);
		}
    }

	#endregion
	
}
