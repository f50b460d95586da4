/*
 * Reveals TextMeshPro text one character at a time, pausing longer after punctuation, and tells
 * the DialogueManager when a patient or stein text has fully appeared.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class TextTypewriter : MonoBehaviour
{
	public string typeOfText;
	public float defaultDelay;
	private TextMeshProUGUI textComponent;
	private DialogueManager dialogueManager;

	public void StartTypewriter(string content)
	{
		textComponent.text = string.Empty;
		// Stops any previous run, so two reveals never overlap on the same text.
		StopAllCoroutines();
		StartCoroutine("Typewriter", content);
	}

	public void SkipTypewriter()
	{
		StopAllCoroutines();
		// Shows everything at once. Because the coroutine is stopped, the end notification is
		// skipped.
		textComponent.maxVisibleCharacters = textComponent.text.Length;
	}

	private TMP_TextInfo textInfo;
	private int counter;

	private string LastXChars(int num)
	{
		string str = string.Empty;
		// Clamping keeps the index counter - i from going negative. The method returns the num + 1
		// characters ending at counter; for example, counter 2 gives characters 0 to 2.
		if (num > counter)
		{
			num = counter;
		}
		for (int i = num; i >= 0; i--) {
			str += textInfo.characterInfo [counter - i].character;
		}
		return str;
	}

	private IEnumerator Typewriter(string content)
	{
		textComponent.maxVisibleCharacters = 0;
		textComponent.text = content;

		// Waits for the end of the frame so TextMeshPro has built textInfo for the new content.
		yield return new WaitForEndOfFrame();

		counter = 0;
		float delay = defaultDelay;

		while (true)
		{
			textInfo = textComponent.textInfo;

			if (textInfo.characterCount > counter)
			{
				// The character checked is the one about to be shown, so its extra delay is the
				// wait after it appears. For example, a comma with defaultDelay 0.05 waits 0.3 s.
				switch (textInfo.characterInfo[counter].character)
				{
					case ',':
					case ';':
					case ':':
						delay += 0.25f;
						break;
					case '.':
					{
						// no extra pause after "Mr." or "Co."
						if (textInfo.characterCount > counter + 1 && !(textInfo.characterInfo [counter + 1].character == '.')) {
							string lastChars = LastXChars (5);
							if (!lastChars.Contains ("Mr") && !lastChars.Contains ("Co"))
								delay += 0.5f;
						} else if (textInfo.characterCount == counter + 1) {
							delay += 0.5f;
						}
						break;
					}
					case '!':
					case '?':
						delay += 0.5f;
						break;
				}
			}
			else
			{
				if (typeOfText == "patient")
				{
					dialogueManager.TypewriterEnded("patient");
				}
				else if (typeOfText == "stein")
				{
					dialogueManager.TypewriterEnded("stein");
				}
				break;
			}

			counter += 1;

			textComponent.maxVisibleCharacters = counter;

			yield return new WaitForSeconds(delay);

			delay = defaultDelay;
		}
	}

	void Start()
	{
		textComponent = GetComponent<TextMeshProUGUI>();
		dialogueManager = DialogueManager.instance;
	}
}
