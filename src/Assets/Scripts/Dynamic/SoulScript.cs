/*
 * A MonoBehaviour whose Start and InsertSoul bodies are empty, so attaching it adds no behaviour.
 */
using UnityEngine;

public class SoulScript : MonoBehaviour {

	#region "Variables"
	private HealthManager healthManager;
	#endregion
    

	#region "Start"
	void Start () {
		
	}
    #endregion

	#region "Particle system methods"
	public void InsertSoul() {
		

	}
	#endregion

}
