using System.Collections.Generic;
using UnityEngine;

public class RenderedParts : MonoBehaviour
{
	public List<GameObject> gameObjects = new List<GameObject>();

	[HideInInspector]
	public List<Renderer> renderers = new List<Renderer>();

	private void Awake()
	{
		foreach (GameObject gameObject in this.gameObjects)
		{
			if (gameObject.GetComponent<Renderer>())
			{
				this.renderers.Add(gameObject.GetComponent<Renderer>());
			}
		}
	}
}
