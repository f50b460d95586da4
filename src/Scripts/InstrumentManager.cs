/*
 * Runs a note-repeating puzzle on an instrument skeleton. A song is chosen, TutorialRoutine plays
 * it repeatedly, and the player must press the matching buttons in order. PlayButton keeps the
 * notes pressed so far, lights each correct note and cancels on a wrong one; a full match calls
 * SongPlayed, which counts down rounds, sends "cured" events and switches to freeplay when rounds
 * hit zero. curedLock blocks input while the "cured" animation plays and AnimationCompleteListener
 * releases it.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using Spine;
using Spine.Unity;

public class InstrumentManager : MonoBehaviour {
    public SkeletonAnimation instrumentSkel;
    public PlayMakerFSM objectManagerFSM;

	#region Song notes

	[Serializable]
	public class MusicNote {
		public int id;
		public string soundString;
		public InstrumentButton button;
		[HideInInspector]
		public bool isGlowing;
	}

	public List<MusicNote> allNotes = new List<MusicNote>();

	[Serializable]
	public class SongNote {
		public int noteID;
		[HideInInspector]
		public MusicNote note;
		public float pauseAfterNote = 0.25f;
	}

	[Serializable]
	public class Song {
		public List<SongNote> song = new List<SongNote>();
		[HideInInspector]
		public List<MusicNote> sequence = new List<MusicNote>();
	}

	public List<Song> songs = new List<Song>();

	Song chosenSong;

	#endregion

	public string curedSound;
	public float curedSoundDelay;

	[HideInInspector]
	public int initialRounds = 1;
	int rounds = 1;

	/// <summary>
	/// Notes pressed toward the current song, never longer than the song.
	/// </summary>
	readonly List<MusicNote> currentSequence = new List<MusicNote>();

	bool symptomCured;

	PlayMakerFSM callbackFSM;

	bool tutorialEnabled = true;
	bool playTutorial = true;
	float tutorialCountdown = 2;
	/// <summary>
	/// When true, the next TutorialRoutine clears glow flags silently instead of playing cancel
	/// animations.
	/// </summary>
	bool freshTutorial = true;

	public string patientAnim = string.Empty;

    void Start () {
        instrumentSkel.state.Complete += AnimationCompleteListener;
        LoadSongs();
    }

	bool curedLock;

	/// <summary>
	/// Releases input only when the "cured" animation finishes, so presses during it are ignored.
	/// </summary>
	void AnimationCompleteListener (TrackEntry trackEntry) {
		if(trackEntry.IsComplete && trackEntry.Animation.Name == "cured") {
			curedLock = false;
		}
	}

	public void StartInstrument () {
		HealthManager.instance.SteinAction("stein-transmission-start");
		StartCoroutine(StartInstrumentRoutine());
	}

	IEnumerator StartInstrumentRoutine () {
		yield return new WaitForSeconds(0.8f);

		if(PatientManager.instance.patientStatus == "ready") {
			rounds = initialRounds;

			foreach(MusicNote note in allNotes) {
				note.button.ActivateButton();
			}

			// Started and stopped by name so only one tutorial loop runs; StopCoroutine(string)
			// only stops coroutines started with a string.
			StopCoroutine("TutorialRoutine");
			StartCoroutine("TutorialRoutine");
		}
	}

	public void StopInstrument () {
		foreach(MusicNote note in allNotes) {
			note.button.DeactivateButton();
		}
		StopAllCoroutines();
	}

	public void RestartInstrument (GameObject callbackSymptom) {
		HealthManager.instance.SteinAction("stein-transmission-start");
		StartCoroutine(RestartInstrumentRoutine(callbackSymptom));
	}
	
	IEnumerator RestartInstrumentRoutine (GameObject callbackSymptom) {
		yield return new WaitForSeconds(0.8f);

		if(PatientManager.instance.patientStatus == "ready") {
			// Each restart takes a fresh song; callbackFSM is kept so SongPlayed can report the
			// cure to the calling symptom.
			ChooseNewSong();

			callbackFSM = callbackSymptom.GetComponent<PlayMakerFSM>();

			foreach(MusicNote note in allNotes) {
				note.button.ActivateButton();
			}
			freshTutorial = true;
			StopCoroutine("TutorialRoutine");
			StartCoroutine("TutorialRoutine");
			symptomCured = false;
		}
	}

	bool freeplayActivated;
	void StartFreeplay () {
		foreach(MusicNote note in allNotes) {
			note.button.ActivateButton();
		}
		freeplayActivated = true;
	}
	
	/// <summary>
	/// Resolves each SongNote's noteID to its MusicNote; an id with no note resolves to null.
	/// </summary>
	void LoadSongs () {
		// Add MusicNote from allNotes to SongNotes
		foreach(Song song in songs) {
			foreach(SongNote songNote in song.song) {
				songNote.note = allNotes.Find(n => n.id == songNote.noteID);
				song.sequence.Add(songNote.note);
			}
		}
		ChooseNewSong();
	}

	void ChooseNewSong () {
		// The chosen song is removed from songs so later picks never repeat it; songs must be
		// non-empty here or songs[0] throws.
		ListExtensions.Shuffle(songs);
		chosenSong = songs[0];
		songs.Remove(chosenSong);
	}

	IEnumerator TutorialRoutine () {
		playTutorial = true;

		// A restarted tutorial after play resets button visuals through CancelSequence; a fresh
		// one only clears flags.
		if(!freshTutorial) {
			CancelSequence();
		} else {
			for(int i = 0; i < currentSequence.Count; i++) {
				if(currentSequence[i].isGlowing) {
					currentSequence[i].isGlowing = false;
				}
			}
			currentSequence.Clear();
		}
		freshTutorial = false;

		while(playTutorial) {
			GameObject notesParticle = Resources.Load("particles/stein-notes-a" + PatientManager.instance.currentAct, typeof(GameObject)) as GameObject;
			Vector2 particlePos = PatientManager.instance.steinSkel.transform.position;
			particlePos = new Vector2(particlePos.x, particlePos.y + 1.1f);
			foreach(SongNote note in chosenSong.song) {
				// Only the last dash-separated part of soundString is used: "a-b-c" plays
				// "instruments-stein-c".
				List<string> noteStrings = note.note.soundString.Split('-').ToList();
				string noteTune = noteStrings[noteStrings.Count - 1];
				DarkTonic.MasterAudio.MasterAudio.PlaySound("instruments-stein-" + noteTune);
				
				Instantiate(notesParticle, particlePos, Quaternion.identity);
				
				yield return new WaitForSeconds(note.pauseAfterNote);

				// PlayButton clears playTutorial on the player's first press, which stops playback
				// after the current note.
				if (!playTutorial) break;
			}

			if(playTutorial) {
				yield return new WaitForSeconds(2);
			}

		}

		// After playback stops, tutorialCountdown drains by frame time; each press resets it to 2,
		// so the tutorial resumes two seconds after the last press.
		while(!playTutorial && tutorialCountdown > 0) {
			tutorialCountdown -= Time.deltaTime;
			if(tutorialCountdown <= 0) {
				tutorialCountdown = 0;
			}
			yield return new WaitForEndOfFrame();
		}

		// Check if after a delay, player has not pressed the buttons. Then start back tutorial
		if(tutorialEnabled) {
			StartCoroutine("TutorialRoutine");
		}
	}

	public void PlayButton (int id, bool isActive) {
		if(!curedLock) {

			// In freeplay, presses only play sound and a pressed animation; nothing is checked.
			if(freeplayActivated) {
				MusicNote newNote;
				newNote = allNotes.Find(n => n.id == id);
				DarkTonic.MasterAudio.MasterAudio.PlaySound(newNote.soundString);
				newNote.button.PlayButton("pressed");

			} else {
				if(!symptomCured && isActive) {
					if(playTutorial) {
						playTutorial = false;
					}

					tutorialCountdown = 2;
					
					MusicNote newNote;
					newNote = allNotes.Find(n => n.id == id);
					DarkTonic.MasterAudio.MasterAudio.PlaySound(newNote.soundString);
				
					newNote = allNotes.Find(n => n.id == id);
					// Pressing a note that is already lit plays "pressed-glowing" and is not added
					// to the sequence.
					if(!newNote.isGlowing) {
						currentSequence.Add(newNote);
						if(currentSequence.Count > chosenSong.song.Count) {
							currentSequence.RemoveAt(0);
						}
				
						// Example for a song 1,2,3: presses 1 and 2 light those notes, and
						// pressing 3 makes the sequence equal to the song, so it is solved.
						if(currentSequence.Count == chosenSong.song.Count && currentSequence.SequenceEqual(chosenSong.sequence)) {
							// Solved
							allNotes.Find(n => n.id == id).button.PlayButton("on");
							foreach(MusicNote note in allNotes.FindAll(n => n.isGlowing == false)) {
								note.button.PlayButton("on");
							}
							SongPlayed(allNotes.Find(n => n.id == id).id);
						} else {
							// Check correct pattern
							for(int i = 0; i < currentSequence.Count; i++) {
								// The first press that differs from the song at the same position
								// cancels the whole sequence, including that press; when every
								// note matches, the newest one lights up.
								if(currentSequence[i] != chosenSong.sequence[i]) {
									// Note is not matching, cancel sequence
									CancelSequence();
									break;
								}
								// Check if progress management should be on (last recognized note)
								if(i == currentSequence.Count - 1) {
									allNotes.Find(n => n.id == id).button.PlayButton("on");
									currentSequence[i].isGlowing = true;
								}
							}
						}
					} else {
						// Play a pressed button
						allNotes.Find(n => n.id == id).button.PlayButton("pressed-glowing");
					}
				}
			}
		}
	}

	/// <summary>
	/// Lit notes play "off" and lose their glow; the unlit one, the wrong press, plays "pressed".
	/// </summary>
	void CancelSequence () {
		for(int i = 0; i < currentSequence.Count; i++) {
			if(currentSequence[i].isGlowing) {
				currentSequence[i].button.PlayButton("off");
				currentSequence[i].isGlowing = false;
			} else {
				currentSequence[i].button.PlayButton("pressed");
			}
		}
		currentSequence.Clear();
	}

	void SongPlayed (int buttonID) {
		curedLock = true;
		symptomCured = true;
		// StopAllCoroutines also ends any running tutorial, and symptomCured blocks scoring until
		// RestartInstrument clears it.
		rounds--;

		StopAllCoroutines();
		instrumentSkel.state.SetAnimation(60, "cured", false);
		if(patientAnim != string.Empty) {
			PatientAnimation.instance.SetAnimation(0, patientAnim, false, 0f);
		}

		foreach(MusicNote note in allNotes) {
			note.isGlowing = false;
		}

		DarkTonic.MasterAudio.MasterAudio.PlaySound(curedSound, 1, null, curedSoundDelay);

		// This object must belong to a block of the active recipe; otherwise the index is -1 and
		// the lookup below fails.
		int blockIndex = BlockManager.instance.activeRecipe.blocks.FindIndex(b => b.blockObjects.Contains(gameObject));

		//Play outro animation when it reaches one round before end
		if(rounds == initialRounds - 1) {
			objectManagerFSM.SendEvent("cured");
		}

		if(rounds == 0) {
			HealthManager.instance.SteinAction("stein-transmission-stop");
			StartFreeplay();
		} else if(BlockManager.instance.activeRecipe.blocks[blockIndex].chosenMethod != "Music") {
			HealthManager.instance.SteinAction("stein-transmission-stop");
		}

		if(callbackFSM != null) {
			callbackFSM.SendEvent("cured");
		}
	}

}
