/*
 * Counts slices across its listed points and sends "sliced" to the object-manager FSM once the
 * count reaches the number of points.
 */
using UnityEngine;
using System.Collections.Generic;

public class SlicePointManager : MonoBehaviour {

	public List<SlicePoint> slicePoints = new List<SlicePoint>();

	int slicedPoints;

	void Awake() {
		foreach(SlicePoint point in slicePoints) {
			point.manager = this;
		}
	}

	public void SlicedOnePoint(int sliceID, SlicePoint point) {
		point.isSliced = true;
		slicedPoints++;

		// Equality, so "sliced" is sent once, on the slice whose count matches the list size.
		if(slicedPoints == slicePoints.Count) {
			PlayMakerFSM fsm = PlayMakerFSM.FindFsmOnGameObject(gameObject, "object-manager");
			fsm.SendEvent("sliced");
		}
	}
}
