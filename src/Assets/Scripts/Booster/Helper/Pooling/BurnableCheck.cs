/*
 * Decides for each pooled fly or spider whether it becomes burnable, using counters and a list
 * that all instances share statically. Flies register in Start. The first fly asked builds a
 * shuffled list that is half true, and each fly asked takes one entry; spiders simply alternate.
 * Each object leaves the count once, either when it answers or when it is destroyed, and the last
 * fly out clears the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class BurnableCheck : MonoBehaviour {

	#region "Variables"
	/// <summary>
	/// Number of flies currently registered and not yet removed.
	/// </summary>
	public static int flyAmount;
	public static List<bool> flyBurnableList = new List<bool>();
	public static bool fliesChanceCalculated = false;

	

	public static bool spiderShouldBurn = false;

	public string type;
	private bool isInSystem;
	private PlayMakerFSM objectManager;
	#endregion

	#region "Start"
	void Start () {
		objectManager = PlayMakerFSM.FindFsmOnGameObject (this.gameObject, "object-manager");
		switch(type) {
			case "fly" :
				isInSystem = true;
				flyAmount++;
				break;
		}
	}
	#endregion

   #region "OnDestroy"
    private void OnDestroy() {
        RemoveFromSystem();
    }
    #endregion

	#region "Other methods"
	/// <summary>
	/// Sends the answer to the object's "object-manager" PlayMaker FSM, then leaves the system so
	/// the fly count drops.
	/// </summary>
	public void ShouldIBeBurnable() {
		bool shouldIBurn = ShouldIBurn ();

		if(shouldIBurn == true) {
			
			objectManager.SendEvent ("burnable");
		
		}
		else {
			objectManager.SendEvent ("not-burnable");
		}

        RemoveFromSystem ();
	}


	bool ShouldIBurn() {
		bool shouldIBurn = false;

		switch(type) {
			case "fly" :
				if(fliesChanceCalculated == false || flyBurnableList.Count == 0) {
					// For example, five flies give halfFlyAmount 2, so the list gets two true and
					// three false entries.
					int halfFlyAmount = Mathf.FloorToInt(flyAmount / 2f);
					for(int i = 0; i < flyAmount; i++) {
						if(i < halfFlyAmount) {
							flyBurnableList.Add (true);
						}
						else {
							flyBurnableList.Add (false);
						}
					}
					flyBurnableList.Shuffle ();
					fliesChanceCalculated = true;
				}

				shouldIBurn = flyBurnableList[0];
				// Remove deletes the first entry equal to the value, which here is always index 0.
				flyBurnableList.Remove (shouldIBurn);
				break;

			case "spider" :
				// Spiders alternate, starting with false: the first spider asked is not burnable,
				// the second is, and so on.
				shouldIBurn = spiderShouldBurn;
				spiderShouldBurn = !spiderShouldBurn;
				break;

		}

		return shouldIBurn;
	}


	void RemoveFromSystem() {

        // isInSystem makes removal happen only once, although both ShouldIBeBurnable and OnDestroy
        // call this. Only flies set it.
        if (isInSystem == true) {
            switch (type) {
                case "fly":
                    flyAmount--;                      
                    if(flyAmount == 0 && fliesChanceCalculated == true) {
						flyBurnableList.Clear ();
						fliesChanceCalculated = false;
                    }
                    break;
            }
            isInSystem = false;
        }



    }

	/// <summary>
	/// Static state outlives the objects, so this returns every shared counter and list to its
	/// starting state.
	/// </summary>
	public static void ResetEverything() {
		flyAmount = 0;
		flyBurnableList.Clear ();
		fliesChanceCalculated = false;

		spiderShouldBurn = false;
	
    }
	#endregion

}
