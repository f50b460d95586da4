/*
 * Holds inspector links from a trigger collider to its HiddenObject and StatusManager, for lookup
 * by LupeDetection.
 */
using UnityEngine;

public class DetectionCollider : MonoBehaviour {

	public HiddenObject hiddenObject;
	public StatusManager statusManager;

}
