/*
 * Fades a full-screen sprite in to white or out to clear. The direction is set after a delay,
 * either by Fade or automatically on scene start.
 */
using System;
using System.Collections;
using UnityEngine;

public class SceneFadeInOut : MonoBehaviour
{
	public float fadeSpeed;
	public SpriteRenderer image;
	public bool fadeOutOnSceneStart;
	private bool allowClicking;
	public string direction;

	void Awake()
	{
		image.enabled = true;
		// Cached from the WunderTool on the object named system; if clicking is off, the fade-out
		// turns it back on.
		allowClicking = GameObject.Find("system").GetComponent <WunderTool> ().allowClicking;
	}

	void Start()
	{
		if (fadeOutOnSceneStart)
		{
			StartCoroutine(FadeRoutine("out", 0.5f));
		}
	}

	void Update()
	{
		if (direction == "out")
		{
			if (image.color.a >= 0.01f)
			{
				// Each frame, Lerp moves fadeSpeed × deltaTime of the remaining distance, for
				// example 2 × 0.016 = 3.2%. Alpha therefore falls gradually and is snapped to
				// clear once it drops below 0.01.
				image.color = Color.Lerp(image.color, Color.clear, fadeSpeed * Time.deltaTime);

				if (!allowClicking)
				{
					// Clicking is allowed once alpha drops to 0.7, before the fade finishes.
					if (image.color.a <= 0.7f) {
						GameObject.Find ("system").GetComponent <WunderTool> ().allowClicking = true;
						allowClicking = true;
					}
				}
			}
			else
			{
				image.color = Color.clear;
				direction = string.Empty;
			}
		}

		if (direction == "in")
		{
			if (image.color.a < 1f)
			{
				image.color = Color.Lerp(image.color, Color.white, fadeSpeed * Time.deltaTime);
			}
			else
			{
				image.color = Color.white;
				direction = string.Empty;
			}
		}
	}

	public void Fade(String dir, float delay)
	{
		StartCoroutine(FadeRoutine(dir, delay));
	}

	private IEnumerator FadeRoutine(string dir, float delay)
	{
		yield return new WaitForSeconds(delay);
		// Update only starts fading once this is set.
		direction = dir;
	}
}
