/*
 * Plays queued spoken lines for two speakers, stein and patient, each with its own queue and one
 * coroutine running at a time. AddDialogue enqueues a line and starts PlayLines only when that
 * speaker is idle. PlayLines waits the line's delay, plays a voice sound, starts the box's
 * typewriter, and waits until TextTypewriter reports back through TypewriterEnded. It then holds
 * the line, waits out any text lock, and clears the box. Dialogue symptoms are spawned through
 * SymptomManager; once their block is unlocked they speak, and they are cured when their speaker
 * falls idle.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;

public class DialogueManager : MonoBehaviour
{
	private class Line
	{
		public string text;
		public string style;
		public float delay;
	}

	private class Speaker
	{
		public string style = "default";
		public Queue<Line> lines = new Queue<Line>();
		public bool isPlaying;
		public bool isTyping;
	}

	// the speech boxes, each with a TextTypewriter whose typeOfText is "stein" / "patient"
	public TextMeshProUGUI steinText;
	public TextMeshProUGUI patientText;
	public float lineHoldTime = 2f; // seconds a typed line stays before the next one

	[HideInInspector] public float randomBlaPitch; // the patient's voice pitch offset
	[HideInInspector] public static DialogueManager instance;

	/// <summary>
	/// True while either speaker still has a queue being played, including the hold after the last
	/// line.
	/// </summary>
	public bool isDialoguePlaying { get { return stein.isPlaying || patient.isPlaying; } }

	private Speaker stein = new Speaker { style = "stein-default" };
	private Speaker patient = new Speaker();
	/// <summary>
	/// The lock is shared, so it holds both speakers' boxes after their hold time.
	/// </summary>
	private bool textLocked; // a held line stays until TextLockContinue

	void Awake()
	{
		instance = this;
	}

	private Speaker GetSpeaker(string owner)
	{
		// Every owner other than "stein", null included, maps to the patient.
		return owner == "stein" ? stein : patient;
	}

	private TextMeshProUGUI Box(string owner)
	{
		return owner == "stein" ? steinText : patientText;
	}

	public void AddDialogue(string text, string style, float delay, string owner)
	{
		Speaker speaker = GetSpeaker(owner);
		speaker.lines.Enqueue(new Line { text = text, style = style, delay = delay });
		if (!speaker.isPlaying)
		{
			// isPlaying is set before the coroutine starts, so later calls only enqueue and the
			// running loop picks up their lines.
			speaker.isPlaying = true;
			StartCoroutine(PlayLines(owner));
		}
	}

	// one random line of a dialogueTriggers entry
	public void AddDialogueTriggered(string key, float delay, string owner)
	{
		// The copy lets Shuffle reorder this list without reordering the database's list. The
		// entry needs at least one line, or lines[0] throws.
		List<string> lines = new List<string>(TriggerLines(key));
		lines.Shuffle();
		AddDialogue(lines[0], "default", delay, owner);
	}

	private List<string> TriggerLines(string key)
	{
		return DatabaseInit.instance.allDialogueTriggerValues.Find(d => d.Key == key).dialogues;
	}

	private IEnumerator PlayLines(string owner)
	{
		Speaker speaker = GetSpeaker(owner);
		while (speaker.lines.Count > 0)
		{
			Line line = speaker.lines.Dequeue();
			yield return new WaitForSeconds(line.delay);
			// Sound name is "bla-" plus the line's style, or the speaker's style when the line's
			// style is "default". Only the patient's pitch is shifted, by randomBlaPitch.
			MasterAudio.PlaySound("bla-" + (line.style == "default" ? speaker.style : line.style), 1f, owner == "patient" ? 1f + randomBlaPitch : 1f);
			speaker.isTyping = true;
			Box(owner).GetComponent<TextTypewriter>().StartTypewriter(line.text);
			// Only TypewriterEnded clears isTyping. If the typewriter never calls it, this speaker
			// stops here and its later lines never play.
			while (speaker.isTyping)
			{
				yield return null;
			}
			yield return new WaitForSeconds(lineHoldTime);
			while (textLocked)
			{
				yield return null;
			}
			// The box is cleared only after the hold and the lock, right before the next dequeue.
			Box(owner).text = string.Empty;
		}
		speaker.isPlaying = false;
	}

	public void TypewriterEnded(string owner)
	{
		GetSpeaker(owner).isTyping = false;
	}

	public void AbortAllDialogues()
	{
		// Routines of dialogue symptoms run on the symptoms' own components, so they are not
		// stopped here.
		StopAllCoroutines();
		foreach (string owner in new string[] { "stein", "patient" })
		{
			Speaker speaker = GetSpeaker(owner);
			speaker.lines.Clear();
			speaker.isPlaying = false;
			speaker.isTyping = false;
			Box(owner).GetComponent<TextTypewriter>().SkipTypewriter();
			Box(owner).text = string.Empty;
		}
	}

	public void TextLockHold()
	{
		textLocked = true;
	}

	public void TextLockContinue()
	{
		textLocked = false;
	}

	public void SetPatientDialogueStyle(string race, string head)
	{
		patient.style = race;
	}

	public void SetSteinDialogueStyle(string style)
	{
		stein.style = style;
	}

	// "list" says all parts in order, "shuffled" one part at random
	public void SpawnDialogueSymptom(string owner, List<string> parts, BlockManager.Block block, string mode, string animationInfo, float startDelay)
	{
		// Rotation "0/0" means no random turn. The symptom always goes onto the object named
		// slot-head-1.
		GameObject symptom = SymptomManager.instance.SpawnSymptom("special/dialogue-symptom", GameObject.Find("slot-head-1"), "0/0", Vector2.zero, 0, "visible", false, false, block);
		DialogueSymptom dialogueSymptom = symptom.GetComponent<DialogueSymptom>();
		dialogueSymptom.owner = owner;
		dialogueSymptom.dialogueParts = new List<string>(parts);
		if (mode == "shuffled")
		{
			dialogueSymptom.dialogueParts.Shuffle();
			// Shuffled mode keeps one random part, so parts must hold at least one entry.
			dialogueSymptom.dialogueParts.RemoveRange(1, parts.Count - 1);
		}
		dialogueSymptom.anim = animationInfo;
		dialogueSymptom.delay = startDelay;
		// Started on the symptom's component, so destroying or deactivating the symptom ends the
		// routine.
		dialogueSymptom.StartCoroutine(DialogueSymptomRoutine(dialogueSymptom, block));
	}

	// the key's "p_" / "s_" names the owner: patient / stein
	public void SpawnTriggerDialogueSymptom(string key, BlockManager.Block block)
	{
		// Any key that does not start with "p_" is spoken by stein.
		SpawnDialogueSymptom(key.StartsWith("p_") ? "patient" : "stein", TriggerLines(key), block, "shuffled", "default", 0f);
	}

	// speaks when its block is unlocked, cured when its lines are done
	private IEnumerator DialogueSymptomRoutine(DialogueSymptom symptom, BlockManager.Block block)
	{
		while (!block.isUnlocked)
		{
			yield return null;
		}
		yield return new WaitForSeconds(symptom.delay);
		if (symptom.anim != "default")
		{
			(symptom.owner == "stein" ? HealthManager.instance.steinSkel : PatientAnimation.instance.skelAnim).state.SetAnimation(1, symptom.anim, false);
		}
		foreach (string part in symptom.dialogueParts)
		{
			AddDialogue(part, "default", 0f, symptom.owner);
		}
		// Waits for that speaker's whole queue, including lines other code added meanwhile, before
		// the symptom is cured.
		while (GetSpeaker(symptom.owner).isPlaying)
		{
			yield return null;
		}
		symptom.GetComponent<StatusManager>().SymptomCured();
	}
}
