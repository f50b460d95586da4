/*
 * Awake gathers the Renderer from each listed object, skipping objects without one, so that other
 * scripts can shift sorting orders.
 */
using System.Collections.Generic;
using UnityEngine;

public class RenderedParts : MonoBehaviour
{
	public List<GameObject> gameObjects = new List<GameObject>();

	[HideInInspector]
	public List<Renderer> renderers = new List<Renderer>();

	private void Awake()
	{
		foreach (GameObject part in this.gameObjects)
		{
			if (part.GetComponent<Renderer>())
			{
				this.renderers.Add(part.GetComponent<Renderer>());
			}
		}
	}
}
