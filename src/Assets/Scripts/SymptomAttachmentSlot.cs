/*
 * Describes an attachment area by name and sorting order, with flags for what is placed in it.
 */
using UnityEngine;

public class SymptomAttachmentSlot : MonoBehaviour {
	
	public string area;
	public int sortingOrder = 0;
	public bool occEgg = false;
	public bool occMosquito = false;
	public bool occSym = false;
	public bool noMosquitoSpawn = false;
	
}
