/*
 * Lets a player file a bug report as a Trello card. SubmitBugCard spends one unit of the saved brC
 * allowance and starts a coroutine. The coroutine picks a board and list through TrelloAPI,
 * attaches a copy of output_log.txt if one exists, builds a Markdown description and uploads the
 * card. The isSubmitting flag blocks overlapping runs, and the submit, loading, success and error
 * objects show which stage was reached. InitBugReportMenu resets those objects from the remaining
 * allowance.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;
using Trello;
using TMPro;

public class BugReportSystem : MonoBehaviour
{
	public TMP_InputField	bugInputField;

	public GameObject		submitButton;
	public GameObject		loadingButton;
	public GameObject		successButton;
	public GameObject		errorButton;

	public TrelloSend		trelloSend;
	public TrelloAPI		trello;

	/// <summary>
	/// Set for the whole coroutine run and cleared on both of its exits, so repeated clicks cannot
	/// start a second upload.
	/// </summary>
	bool isSubmitting = false;

	public void SubmitBugCard ()		//beginning of bug card submission process
	{
		// The allowance is decremented and saved before the upload begins, so a run that fails
		// later still uses it up; with none left the call does nothing.
		if (!isSubmitting && SavegameSystem.instance.brC > 0)
		{
			SavegameSystem.instance.brC--;
			SavegameSystem.instance.SavePlayerPrefs();
			StartCoroutine(SubmitBugCardRoutine());
		}
	}

	public void InitBugReportMenu ()
	{
		// With no allowance left, only the error object is shown.
		if (SavegameSystem.instance.brC <= 0)
		{
			submitButton.SetActive(false);
			successButton.SetActive(false);
			errorButton.SetActive(true);
		}

		else
		{
			submitButton.SetActive(true);
			successButton.SetActive(false);
			errorButton.SetActive(false);
		}
	}

	IEnumerator SubmitBugCardRoutine ()
	{
		isSubmitting = true;
		submitButton.SetActive(false);
		loadingButton.SetActive(true);
		
		trello.SetKeyToken("YOUR_TRELLO_API_KEY","YOUR_TRELLO_API_TOKEN");
		trello.PopulateBoards();
		// Polls a static flag on TrelloAPI, waiting one frame per check until the boards have
		// arrived.
		while (!TrelloAPI.boardsPopulated)
		{
			yield return new WaitForEndOfFrame();
		}
		trello.SetCurrentBoard("Wunderdoktor Bug Reports");
		
		// Steam builds go to the Steam list and all others to the non-Steam list, based on whether
		// SteamManager initialized.
		string trelloList = "Non-Steam Bugs";
		
		if (SteamManager.Initialized)
		{
			trelloList = "Steam Bugs";
		}
		
		trello.PopulateLists();
		while (!TrelloAPI.listsPopulated)
		{
			yield return new WaitForEndOfFrame();
		}
		trello.SetCurrentList(trelloList);

		// If the named list was not found, the run stops here with the error object shown, and the
		// spent allowance is not given back.
		if (trello.GetCurrentListId () == string.Empty || trello.GetCurrentListId () == null)
		{
			loadingButton.SetActive(false);
			submitButton.SetActive(false);
			successButton.SetActive(false);
			errorButton.SetActive(true);
			isSubmitting = false;
			yield break;
		}

		TrelloCard card = new TrelloCard ();
		
		string userName = "Unknown";
		string steamID =  "Unknown SteamID";
		
		// The name and ID keep their Unknown defaults when Steam is not running.
		if (SteamManager.Initialized)
		{
			userName = SteamFriends.GetPersonaName();
			steamID = SteamUser.GetSteamID().ToString();
		}
		
		string systemTime = "Time: " + System.DateTime.Now.ToLongTimeString();
		string systemDate = "Date: " + System.DateTime.Today.ToLongDateString();

		string cardName = "Report by " + userName + " at " + System.DateTime.Now.ToShortTimeString();
		
		// The log is copied, the copy is read into memory and then deleted, so the attachment
		// comes from a separate file rather than the live log.
		if (File.Exists(Application.dataPath + "/output_log.txt"))
		{
			File.Copy(Application.dataPath + "/output_log.txt", Application.dataPath + "/output_log_br.txt", true);
			while (!File.Exists(Application.dataPath + "/output_log_br.txt"))
			{
				yield return new WaitForEndOfFrame();
			}
			FileStream file = File.OpenRead(Application.dataPath + "/output_log_br.txt");
			while (file == null)
			{
				yield return new WaitForEndOfFrame();
			}
			byte[] outputLogByteArray = ReadFully(file);
			while (outputLogByteArray == null)
			{
				yield return new WaitForEndOfFrame();
			}
			file.Close();
			File.Delete(Application.dataPath + "/output_log_br.txt");
			while (File.Exists(Application.dataPath + "/output_log_br.txt"))
			{
				yield return new WaitForEndOfFrame();
			}
			card.fileSource = outputLogByteArray;
			card.fileName = "output_log.txt";
		}
		
		// Act and position are filled in only when the save details have exactly two entries;
		// otherwise the description shows a lone underscore.
		List<string> sessionSaveDetails = SavegameSystem.instance.GetSessionSaveDetails();

		string cAct = string.Empty;
		string cPos = string.Empty;
		
		if (sessionSaveDetails.Count == 2)
		{
			cAct = sessionSaveDetails[0];
			cPos = sessionSaveDetails[1];
		}

		card.name = cardName;
		
		// Markdown card body; the playtime uses Time.time, so 125 seconds is printed as "2:05
		// min".
		card.desc =
			"#Wunderdoktor " + Application.version +
			"\nIntended platform: " + PatientManager.instance.intendedPlatform +
			"\n___" +
			"\n###System Information" +
			"\n- " + SystemInfo.operatingSystem +
			"\n- " + SystemInfo.processorType +
			"\n- " + SystemInfo.systemMemorySize + " MB" +
			"\n- " + SystemInfo.graphicsDeviceName +
			" (" + SystemInfo.graphicsDeviceType + ")" +
			"\n\n___" +
			"\n###Steam" +
			"\nUsername: " + userName +
			"\nSteam ID: " + steamID +
			"\n\n___" +
			"\n###User Bug Report" +
			"\n```\n" + bugInputField.text + "```" +
			"\n\n___" + 
			"\n###Game Info" +
			"\nCurrent Act / Position: " + cAct + "_" + cPos +
			"\n___" +
			"\n###Other Information" +
			"\nSystem " + systemTime +
			", " + systemDate +
			"\nPlaytime: " + string.Format("{0:0}:{1:00}", Mathf.Floor(Time.time / 60), Mathf.Floor(Time.time % 60)) + " min\n";

		card.idList = trello.GetCurrentListId();
		
		trello.UploadCard(card);
		// The success object is shown only after TrelloAPI reports that the upload finished.
		while (!TrelloAPI.isUploaded)
		{
			yield return new WaitForEndOfFrame();
		}

		loadingButton.SetActive(false);
		successButton.SetActive(true);
		errorButton.SetActive(false);

		isSubmitting = false;
	}
	
	/// <summary>
	/// Copies the stream into a byte array in 16 KB chunks until Read returns 0; the caller still
	/// owns the stream and closes it.
	/// </summary>
	public static byte[] ReadFully(Stream input)
	{
		byte[] buffer = new byte[16*1024];
		using (MemoryStream ms = new MemoryStream())
		{
			int read;
			while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
			{
				ms.Write(buffer, 0, read);
			}
			return ms.ToArray();
		}
	}
}
