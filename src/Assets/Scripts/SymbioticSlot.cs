/*
 * Records which symptom owns a slot and whether the slot is taken.
 */
using UnityEngine;

public class SymbioticSlot : MonoBehaviour {

	public GameObject parentSymptom;
	public bool isOccupied = false;
	
}
