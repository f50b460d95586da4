/*
 * Applies the inspector sorting layer name and order to this object's Renderer once, at Start.
 */
using UnityEngine;

public class CustomMaskSortingLayer : MonoBehaviour {

	/// <summary>
	/// Must name an existing sorting layer.
	/// </summary>
	public string sortingLayerName;
	public int sortingOrder;

	void Start () {
		GetComponent<Renderer>().sortingLayerName = sortingLayerName;
		GetComponent<Renderer>().sortingOrder = sortingOrder;
	}
}
