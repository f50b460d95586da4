using UnityEngine;
using System.Collections.Generic;

// The wax bomb: a burst of wax drops (WaxBehaviour), one along each path animation, for the player to collect.
public class WaxManager : MonoBehaviour {

	[HideInInspector]
	public static WaxManager instance;

	public GameObject waxPrefab;
	public Transform spawnPoint;
	public List<string> pathAnimations = new List<string>();

	void Awake() {
		instance = this;
	}

	public void TriggerWaxBomb() {
		foreach(string path in pathAnimations) {
			GameObject wax = Instantiate(waxPrefab, spawnPoint.position, Quaternion.identity);
			wax.GetComponentInChildren<WaxBehaviour>().pathAnimation = path;
		}
	}
}
