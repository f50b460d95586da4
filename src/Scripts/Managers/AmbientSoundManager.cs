/*
 * Plays one ambient sound after a delay and keeps its variation, so it can be stopped or faded;
 * both clear the handle, so a second call does nothing.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class AmbientSoundManager : MonoBehaviour
{
	public string ambientSound;
	private SoundGroupVariation ambientResult;

	public void StartAmbient(float delay)
	{
		ambientResult = MasterAudio.PlaySound(ambientSound, 1.0f, null, delay, null, false, false).ActingVariation;
	}

	public void StopAmbient()
	{
		if (ambientResult != null)
		{
			ambientResult.Stop();
			ambientResult = null;
		}
	}

	public void FadeOutAmbient()
	{
		if (ambientResult != null)
		{
			ambientResult.FadeOutNow(0.5f);
			ambientResult = null;
		}
	}
}
