/*
 * A spot that pinned objects occupy: PinObject adds to occupiedBy, picking removes from it, and
 * isReady holds while the area is enabled and below maxOccupation.
 */
using UnityEngine;
using System.Collections.Generic;

public class AttachmentArea : MonoBehaviour {

	public string areaName;
	public bool isOven;
	public int maxOccupation = 1;
	public bool areaIsEnabled = true;
	public PlayMakerFSM parentObjectFSM;

	[HideInInspector]
	public List<GameObject> occupiedBy = new List<GameObject>();

	public bool isReady {
		get { return areaIsEnabled && occupiedBy.Count < maxOccupation; }
	}
}
