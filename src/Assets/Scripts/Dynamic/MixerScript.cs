using UnityEngine;
using Spine.Unity;

// The mixer in the compartment (acts 1-3): its button, when activated and clicked (Hyperlink -> MixerButtonPressed),
// spawns the ingredient; the next patient waits until that ingredient is gone.
public class MixerScript : MonoBehaviour {

	[HideInInspector]
	public static MixerScript instance;

	public SkeletonAnimation mixerSkel;
	public Hyperlink mixerButtonHyperlink;
	public Transform spawnPoint;
	public string ingredient = string.Empty;

	[HideInInspector]
	public bool ingredientWasSpawned;
	GameObject spawnedIngredient;

	void Awake() {
		instance = this;
	}

	void Update() {
		if(ingredientWasSpawned && spawnedIngredient == null) {
			ingredientWasSpawned = false;
		}
	}

	public void InitMixer() {
		ingredientWasSpawned = false;
		SetupMixerLights();
	}

	public void SetupMixerLights() {
		mixerButtonHyperlink.isActive = false;
		mixerSkel.state.SetAnimation(1, "lights-off", false);
	}

	public void ActivateMixerButton() {
		mixerButtonHyperlink.isActive = true;
		mixerSkel.state.SetAnimation(1, "lights-on", true);
	}

	public void MixerButtonPressed() {
		SetupMixerLights();
		GameObject prefab = Resources.Load("symptoms/" + ingredient, typeof(GameObject)) as GameObject;
		spawnedIngredient = Instantiate(prefab, spawnPoint.position, Quaternion.identity);
		ingredientWasSpawned = true;
	}
}
