using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds dialogue settings only; it has no behaviour of its own.
/// </summary>
public class DialogueSymptom : MonoBehaviour {

	public List<string> dialogueParts = new List<string>();
	public float delay;
	public string trigger = string.Empty; // which parameter will trigger the dialogue e.g. 'mouth lid' / see effectkeywords
	public string owner = string.Empty; // who's saying the sentences
	public string anim = "default"; // idle, talk, else
}
