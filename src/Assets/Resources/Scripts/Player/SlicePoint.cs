/*
 * One slice point on a symptom; SlicePointManager sets manager and isSliced.
 */
using UnityEngine;

public class SlicePoint : MonoBehaviour {

	public int sliceID;

	[HideInInspector]
	public bool isSliced;
	[HideInInspector]
	public SlicePointManager manager;
}
