/*
 * Keeps three binary save files under the persistent data path: session progress, collected scraps
 * with unlockables, and menu settings. It mirrors the first two to Steam Remote Storage when cloud
 * saving is on. Save methods copy live state from singleton managers into the static savegame
 * objects and serialize them. Load methods first copy any cloud file over the local one,
 * deserialize through SavegameBinder, then push the values back into those managers. Between saves
 * the component tracks persistent objects and named triggers, and changedTriggers records each
 * trigger's previous value so RestoreAllChangedTriggers can undo changes made since the last
 * session save or load.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;
using Steamworks;


public class SavegameSystem : MonoBehaviour {

	/// <summary>
	/// Serialized form of one run in progress; SaveSessionSavegame writes it, and
	/// LoadSessionSavegame and GetSessionSaveDetails read it back.
	/// </summary>
	[System.Serializable]
	public class SessionSavegame {
		public int currentAct;
		public int currentPosition;
		public List<PersistentObjectSG> persistentObjects = new List<PersistentObjectSG>();
		public List<PersistentTrigger> persistentTriggers = new List<PersistentTrigger>();
		public int ovenAsh;

		/// <summary>
		/// These three flags default to true for a fresh run and are copied to and from the
		/// component's fields of the same names on save and load.
		/// </summary>
		public bool wasStartedFromAct1 = true;
		public bool noDeaths = true;
		public bool noDamage = true;
	}

	/// <summary>
	/// Progress kept across runs; DeleteSavegames removes it together with the session file.
	/// </summary>
	[System.Serializable]
	public class ScrapsSavegame {
		public List<AlmanachManager.AlmanachScrap> scraps = new List<AlmanachManager.AlmanachScrap>();
		/// <summary>
		/// SaveScrapsSavegame computes this as act*100+position, so act 3 position 4 is stored as
		/// 304.
		/// </summary>
		public int highestSavegameValue = 101;     // meaning act 1 - first position

		public bool gameFinishedOnce;
		public int highestNewspaperRead;
	}

	/// <summary>
	/// Menu settings, saved only to the local file and never to Steam Remote Storage.
	/// </summary>
	[System.Serializable]
	public class PlayerPrefs {
		public float volume;
		public int chosenResValue;
		public int chosenResWidth;
		public int chosenResHeight;
		public bool chosenFullscreen;

        /// <summary>
        /// brC and brD are saved together; LoadPlayerPrefs keeps brC only when brD equals today's
        /// weekday, and otherwise puts it back to 6.
        /// </summary>
        public int brC = 6;
        public DayOfWeek brD = DayOfWeek.Monday;
	}

    /// <summary>
    /// Savable copy of PersistentObject without the GameObject reference; the conversion methods
    /// below map between the two by name and existingFromStart only.
    /// </summary>
    [System.Serializable]
	public class PersistentObjectSG {
		public string name;
		public bool existingFromStart;

	}

	/// <summary>
	/// Runtime entry pairing a live object with the name used to respawn it through ObjectSpawner.
	/// </summary>
	[System.Serializable]
	public class PersistentObject {
		public string name;
		public GameObject go;
		public bool existingFromStart;
	}

	/// <summary>
	/// A named flag; triggerID is the lookup key for ChangePersistentTrigger and
	/// RestoreAllChangedTriggers, and ResetAllResettableTriggers sets triggerBool to false on
	/// entries with resetAfterPatient.
	/// </summary>
	[System.Serializable]
	public class PersistentTrigger {
		public string triggerID = string.Empty;
		public bool triggerBool;

		public bool resetAfterPatient;
	}

	// a save file may hold only the savegame's own types; any other is refused before it is built
	class SavegameBinder : System.Runtime.Serialization.SerializationBinder {
		/// <summary>
		/// The generic lists and the DayOfWeek enum are allowed because they appear inside the
		/// savegame objects' fields.
		/// </summary>
		static readonly Type[] savegameTypes = { typeof(SessionSavegame), typeof(ScrapsSavegame), typeof(PlayerPrefs), typeof(PersistentObjectSG), typeof(PersistentTrigger), typeof(AlmanachManager.AlmanachScrap),
			typeof(List<PersistentObjectSG>), typeof(List<PersistentTrigger>), typeof(List<AlmanachManager.AlmanachScrap>), typeof(DayOfWeek) };

		/// <summary>
		/// Matches on the full type name only and ignores assemblyName; any name not in
		/// savegameTypes throws SerializationException, so the Load call that hit it fails with
		/// that exception.
		/// </summary>
		public override Type BindToType (string assemblyName, string typeName)
		{
			Type type = Array.Find (savegameTypes, t => t.FullName == typeName);
			if (type == null)
				throw new System.Runtime.Serialization.SerializationException ("Savegame holds a type it may not: " + typeName);
			return type;
		}
	}

	/// <summary>
	/// Static, so the last saved or loaded data is shared by every instance and outlives scene
	/// loads.
	/// </summary>
	static SessionSavegame sessionSavegame = new SessionSavegame();
	static ScrapsSavegame scrapsSavegame = new ScrapsSavegame();
	static PlayerPrefs playerPrefs = new PlayerPrefs();

	/// <summary>
	/// Mirrors of ScrapsSavegame fields; SaveScrapsSavegame copies them out and LoadScrapsSavegame
	/// copies them back.
	/// </summary>
	public bool gameFinishedOnce;
	public int highestNewspaperRead;

	[HideInInspector]
    public int brC = 6;

    public int highestSavegameValue = 101;     // meaning act 1 - first position

    [HideInInspector]
    public bool wasStartedFromAct1 = true;

    [HideInInspector]
    public bool noDeaths = true;

    [HideInInspector]
    public bool noDamage = true;

	public List<PersistentObject> persistentObjects = new List<PersistentObject>();
	public List<PersistentTrigger> persistentTriggers = new List<PersistentTrigger>();
	/// <summary>
	/// Holds the prior value of each trigger change since the last session save or load, in the
	/// order the changes were made.
	/// </summary>
	List<PersistentTrigger> changedTriggers = new List<PersistentTrigger>();
	ObjectSpawner objectSpawner;

	/// <summary>
	/// Set in Awake; other scripts reach the save system through this, while ObjectSpawner.instance
	/// is read only later, in Start.
	/// </summary>
	[HideInInspector]
	public static SavegameSystem instance;

	#region Persistent Objects conversion FIX

	/// <summary>
	/// Builds new entries, so the saved list does not hold the runtime PersistentObject instances.
	/// </summary>
	List<PersistentObjectSG> ConvertPOtoPOSG (List<PersistentObject> po)
	{
		List<PersistentObjectSG> posg = new List<PersistentObjectSG>();

		foreach (PersistentObject obj in po) {
			PersistentObjectSG tempPOSG = new PersistentObjectSG();
			tempPOSG.existingFromStart = obj.existingFromStart;
			tempPOSG.name = obj.name;
			
			posg.Add (tempPOSG);
		}

		return posg;
	}

	/// <summary>
	/// The restored entries have no GameObject; SpawnPersistentObjects fills go for those with
	/// existingFromStart and drops the rest.
	/// </summary>
	List<PersistentObject> ConvertPOSGtoPO (List<PersistentObjectSG> posg)
	{
		List<PersistentObject> po = new List<PersistentObject>();
		
		foreach (PersistentObjectSG obj in posg) {
			PersistentObject tempPO = new PersistentObject();
			tempPO.existingFromStart = obj.existingFromStart;
			tempPO.name = obj.name;
			
			po.Add (tempPO);
		}
		
		return po;
	}

	#endregion
	
	/// returns 2 values, current Act and current Position
	public List<string> GetSessionSaveDetails ()
	{
		// Stays empty when there is no session file, so a Count of 0 means no session save.
		List<string> savedetails = new List<string>();

		#region STEAM SAVE

		// As a side effect, the cloud copy overwrites the local session file before it is read.
		if (CloudSavingEnabled() && 
			SteamRemoteStorage.FileExists("wd-session-savegame.wds"))
		{
			var fileSize = SteamRemoteStorage.GetFileSize("wd-session-savegame.wds");
			byte[] data = new byte[fileSize];
			SteamRemoteStorage.FileRead("wd-session-savegame.wds", data, SteamRemoteStorage.GetFileSize("wd-session-savegame.wds"));
			string path = Application.persistentDataPath + "-session-savegame.wds";
			ByteArrayToFile(path, data);
		}
		#endregion
		
		if (File.Exists (Application.persistentDataPath + "-session-savegame.wds")) 
		{
			BinaryFormatter bf = new BinaryFormatter() { Binder = new SavegameBinder() };
			SessionSavegame loadedSave;
			using (FileStream file = File.Open (Application.persistentDataPath + "-session-savegame.wds", FileMode.Open))
				loadedSave = (SessionSavegame)bf.Deserialize (file);

            // Entry 0 is the act and entry 1 the position, both as decimal strings; act 2 position
            // 3 gives "2" and "3".
            savedetails.Add (loadedSave.currentAct.ToString());
            savedetails.Add (loadedSave.currentPosition.ToString());
        }

        return savedetails;
    }

    /// <summary>
    /// True only when the Steam API has started and cloud storage is on for both the app and the
    /// account; every Steam Remote Storage call in this class is guarded by it.
    /// </summary>
    public bool CloudSavingEnabled ()
    {
        if (SteamManager.Initialized &&
            SteamRemoteStorage.IsCloudEnabledForApp() &&
            SteamRemoteStorage.IsCloudEnabledForAccount())
        {
            return true;
        }
        return false; 
    }

    public void SaveSessionSavegame ()
    {
        // Clearing here makes the current trigger values the new baseline that
        // RestoreAllChangedTriggers rewinds to.
        changedTriggers.Clear();

        sessionSavegame.currentAct = PatientManager.instance.currentAct;
        sessionSavegame.currentPosition = PatientManager.instance.currentPosition;
        sessionSavegame.persistentObjects = ConvertPOtoPOSG (persistentObjects);
        // Assigns the same list object, not a copy, so later trigger changes also show up in
        // sessionSavegame.
        sessionSavegame.persistentTriggers = persistentTriggers;
        sessionSavegame.ovenAsh = OvenManager.instance.currentAsh;

        sessionSavegame.noDamage = noDamage;
        sessionSavegame.noDeaths = noDeaths;
        sessionSavegame.wasStartedFromAct1 = wasStartedFromAct1; 

        BinaryFormatter bf = new BinaryFormatter();
        int fileSize;
        using (FileStream file = File.Create (Application.persistentDataPath + "-session-savegame.wds")) {
            bf.Serialize (file, sessionSavegame);
            fileSize = (int)file.Length;
        }

        #region STEAM SAVE  
        // The local file is written first and its bytes are then sent to the cloud, so both copies
        // hold the same data.
        if (CloudSavingEnabled())
        {
            byte[] data = new byte[fileSize];

            data = File.ReadAllBytes(Application.persistentDataPath + "-session-savegame.wds");
            SteamRemoteStorage.FileWrite("wd-session-savegame.wds", data, (int)data.LongLength);
        }
        #endregion
    }

	/// <summary>
	/// Removes the session and scraps saves locally and in the cloud but keeps the player prefs
	/// file, then returns to the main menu.
	/// </summary>
	public void DeleteSavegames()
	{
		if (File.Exists (Application.persistentDataPath + "-session-savegame.wds")) 
		{
			File.Delete (Application.persistentDataPath + "-session-savegame.wds");
		}
		
		if (File.Exists (Application.persistentDataPath + "-scraps-savegame.wds")) {
			File.Delete (Application.persistentDataPath + "-scraps-savegame.wds");
		}

        if (CloudSavingEnabled()) 
		{
			if (SteamRemoteStorage.FileExists ("wd-session-savegame.wds")) {
				SteamRemoteStorage.FileDelete ("wd-session-savegame.wds");
			} 
			if (SteamRemoteStorage.FileExists ("wd-scraps-savegame.wds")) {
				SteamRemoteStorage.FileDelete ("wd-scraps-savegame.wds");
			}
		}

		MenuSystem.instance.BackToMainMenu ();
    }

	public void SaveScrapsSavegame ()
	{
		// Stores a reference to the almanach's live list, so what gets written is its state at the
		// moment of Serialize.
		scrapsSavegame.scraps = AlmanachManager.instance.scraps;

		// Encodes progress as act*100+position; act 2 position 7 gives 207, which replaces a
		// stored 203 but not a stored 301.
		if (((PatientManager.instance.currentAct * 100) + PatientManager.instance.currentPosition) > highestSavegameValue) {
			scrapsSavegame.highestSavegameValue = ((PatientManager.instance.currentAct) * 100) + PatientManager.instance.currentPosition;
			highestSavegameValue = scrapsSavegame.highestSavegameValue;
		}
		scrapsSavegame.gameFinishedOnce = gameFinishedOnce;
		scrapsSavegame.highestNewspaperRead = highestNewspaperRead;

		BinaryFormatter bf = new BinaryFormatter();
		int fileSize;
		using (FileStream file = File.Create (Application.persistentDataPath + "-scraps-savegame.wds")) {
			bf.Serialize (file, scrapsSavegame);
			fileSize = (int)file.Length;
		}
		
		#region STEAM SAVE  
		if (CloudSavingEnabled())
		{
			byte[] data = new byte[fileSize];
			
			data = File.ReadAllBytes(Application.persistentDataPath + "-scraps-savegame.wds");
			SteamRemoteStorage.FileWrite("wd-scraps-savegame.wds", data, (int)data.LongLength);
		}
		#endregion
	}

	public void SavePlayerPrefs ()
	{
		playerPrefs.volume = MenuSystem.instance.getMasterVolume ();
		playerPrefs.chosenResValue = MenuSystem.instance.chosenResValue;
		playerPrefs.chosenResWidth = MenuSystem.instance.chosenResWidth;
		playerPrefs.chosenResHeight = MenuSystem.instance.chosenResHeight;
		playerPrefs.chosenFullscreen = MenuSystem.instance.chosenFullscreen;
		playerPrefs.brC = brC;
		// Stamps today's weekday so LoadPlayerPrefs can tell whether brC was saved on the same
		// weekday.
		playerPrefs.brD = System.DateTime.Today.DayOfWeek;
		
		BinaryFormatter bf = new BinaryFormatter();
		using (FileStream file = File.Create (Application.persistentDataPath + "-player-prefs.wds")) {
			bf.Serialize (file, playerPrefs);
		}
	}
	
	/// <summary>
	/// Returns false and changes nothing when no local session file exists after the cloud copy
	/// step; a file holding a disallowed type throws from Deserialize.
	/// </summary>
	public bool LoadSessionSavegame ()
	{
		#region STEAM SAVE
		if (CloudSavingEnabled() &&
			SteamRemoteStorage.FileExists("wd-session-savegame.wds"))
		{
			var fileSize = SteamRemoteStorage.GetFileSize("wd-session-savegame.wds");
			byte[] data = new byte[fileSize];
			SteamRemoteStorage.FileRead("wd-session-savegame.wds", data, SteamRemoteStorage.GetFileSize("wd-session-savegame.wds"));
			string path = Application.persistentDataPath + "-session-savegame.wds";
			ByteArrayToFile(path, data);
		}
		#endregion

		bool wasLoaded = false;

		if (File.Exists (Application.persistentDataPath + "-session-savegame.wds")) 
		{
			BinaryFormatter bf = new BinaryFormatter() { Binder = new SavegameBinder() };
			using (FileStream file = File.Open (Application.persistentDataPath + "-session-savegame.wds", FileMode.Open))
				sessionSavegame = (SessionSavegame)bf.Deserialize (file);

			// Loaded trigger values become the baseline, so changes recorded earlier can no longer
			// be restored.
			changedTriggers.Clear();

			PatientManager.instance.currentAct = sessionSavegame.currentAct;
			PatientManager.instance.currentPosition = sessionSavegame.currentPosition;
			persistentObjects = ConvertPOSGtoPO (sessionSavegame.persistentObjects);
			persistentTriggers = sessionSavegame.persistentTriggers;
			// Uses AddAsh rather than assignment, so the saved amount is added to whatever
			// OvenManager already holds.
			OvenManager.instance.AddAsh (sessionSavegame.ovenAsh);
			noDamage = sessionSavegame.noDamage;
			noDeaths = sessionSavegame.noDeaths;
			wasStartedFromAct1 = sessionSavegame.wasStartedFromAct1;

			wasLoaded = true;
		}

		return wasLoaded;
	}
	
	public bool LoadScrapsSavegame ()
	{
		#region STEAM SAVE
		if (CloudSavingEnabled() &&
			SteamRemoteStorage.FileExists("wd-scraps-savegame.wds"))
		{
			var fileSize = SteamRemoteStorage.GetFileSize("wd-scraps-savegame.wds");
			byte[] data = new byte[fileSize];
			SteamRemoteStorage.FileRead("wd-scraps-savegame.wds", data, SteamRemoteStorage.GetFileSize("wd-scraps-savegame.wds"));
			string path = Application.persistentDataPath + "-scraps-savegame.wds";
			ByteArrayToFile(path, data);
		}
		#endregion

		bool wasLoaded = false;

		if (File.Exists (Application.persistentDataPath + "-scraps-savegame.wds")) 
		{
			BinaryFormatter bf = new BinaryFormatter() { Binder = new SavegameBinder() };
			using (FileStream file = File.Open (Application.persistentDataPath + "-scraps-savegame.wds", FileMode.Open))
				scrapsSavegame = (ScrapsSavegame)bf.Deserialize (file);

			// Overwrites the in-memory highest value with the saved one, even when the current
			// value is higher.
			highestSavegameValue = scrapsSavegame.highestSavegameValue;

			gameFinishedOnce = scrapsSavegame.gameFinishedOnce;
			highestNewspaperRead = scrapsSavegame.highestNewspaperRead;

			AlmanachManager.instance.scraps = scrapsSavegame.scraps;

			wasLoaded = true;

			// Any collected scrap means the almanach was found. The trigger is set on the current
			// persistentTriggers list, so an "almanach-acquired" entry must exist there, and a
			// later LoadSessionSavegame replaces that list with the saved one.
			if (scrapsSavegame.scraps.FindAll (s => s.isCollected).Count > 0) {
				ChangePersistentTrigger ("almanach-acquired", true);

				AlmanachManager.instance.ActivateAlmanach (false); 
			}
		}
		return wasLoaded;
	}	

	/// <summary>
	/// Local only; returns false and leaves MenuSystem untouched when there is no prefs file.
	/// </summary>
	public bool LoadPlayerPrefs ()
	{
		if (File.Exists (Application.persistentDataPath + "-player-prefs.wds")) 
		{
			BinaryFormatter bf = new BinaryFormatter() { Binder = new SavegameBinder() };
			using (FileStream file = File.Open (Application.persistentDataPath + "-player-prefs.wds", FileMode.Open))
				playerPrefs = (PlayerPrefs)bf.Deserialize (file);
			
			MenuSystem.instance.SetAudioVolume (playerPrefs.volume);
			MenuSystem.instance.chosenResValue = playerPrefs.chosenResValue;
			MenuSystem.instance.chosenResWidth = playerPrefs.chosenResWidth;
			MenuSystem.instance.chosenResHeight = playerPrefs.chosenResHeight;
			MenuSystem.instance.chosenFullscreen = playerPrefs.chosenFullscreen;
			
			brC = playerPrefs.brC;
            // A brC of 2 saved on a Monday and loaded on a Tuesday comes back as 6.
            if (System.DateTime.Today.DayOfWeek != playerPrefs.brD)
            {
                brC = 6;
            }
			
			return true;
		}
		return false;
	}
	
	void Awake ()
	{
		instance = this;
	}
	
	void Start ()
	{
		objectSpawner = ObjectSpawner.instance;
	}
	
	/// <summary>
	/// Marks every tracked object as existing from start, on both the record and its StatusManager,
	/// so SpawnPersistentObjects will respawn it. Entries with a null name are pruned first, and
	/// records not yet flagged need a live go with a StatusManager.
	/// </summary>
	public void SaveAllPersistentSymptoms ()
	{
		persistentObjects.RemoveAll (p => p == null || p.name == null);
		
		foreach (PersistentObject po in persistentObjects) {
			if (!po.existingFromStart) {
				po.existingFromStart = true;
				po.go.GetComponent <StatusManager> ().existingFromStart = true;
			}
		}
	}

	/// <summary>
	/// Recreates each flagged object from its name through ObjectSpawner and replaces any current
	/// instance; Start must have run so that objectSpawner is set.
	/// </summary>
	public void SpawnPersistentObjects ()
	{
		foreach (PersistentObject po in persistentObjects) {
			if (po != null && po.existingFromStart) {
				if (po.go != null)
					Destroy (po.go);
				
				// Only the first spawned object is used, and it must carry a PickableObject.
				List<GameObject> objectGOs = objectSpawner.SpawnObjects (po.name, 1, null, false, Vector3.zero, false, false);
				PickableObject pickObj = objectGOs[0].GetComponent<PickableObject>();
				Spine.Unity.SkeletonAnimation skel = objectGOs[0].GetComponent<Spine.Unity.SkeletonAnimation>();
				if (skel!=null)
				{
					// fade-in is played on track 105 only when the skeleton's data contains an
					// animation of that name.
					if(skel.skeleton.Data.Animations.Find(x=> x.Name == "fade-in")!=null)
					{
						skel.state.SetAnimation(105, "fade-in",false);
					}
				}

				// Respawned objects play the respawn animation, are not pickable and have their
				// particles disabled at once.
				pickObj.bringToFrontMode = PickableObject.BringToFrontModeEnum.AtSpawn;
				pickObj.bringToFrontAtSpawnTiming = 1;
				pickObj.PlayRespawnAnimation ();
				pickObj.SetPickable (false);
				pickObj.DisableParticles (0f);

				po.go = objectGOs [0];
				po.existingFromStart = true;
				
				objectGOs [0].GetComponent <StatusManager> ().existingFromStart = true;
			}
		}

		// Drops entries that were not flagged and so got no GameObject, such as unflagged records
		// restored from a save.
		persistentObjects.RemoveAll (p => p == null || p.name == null || p.go == null);
	}

	/// <summary>
	/// Ignores objects that are already tracked; stripping "(Clone)" stores a clone of prefab X
	/// under the name X, ready for a later spawn.
	/// </summary>
	public void AddPersistentObject (GameObject obj)
	{
		if (persistentObjects.Find (p => p.go == obj) == null) {
			PersistentObject po = new PersistentObject ();
			po.go = obj;
			po.name = obj.name.Replace ("(Clone)", string.Empty);
			
			// obj must have a StatusManager component.
			if (obj.GetComponent <StatusManager> ().existingFromStart)
				po.existingFromStart = true;
			
			persistentObjects.Add (po);
		}
	}
	
	public void RemovePersistentObject (GameObject obj)
	{
		// Objects that are not tracked are ignored.
		PersistentObject po = persistentObjects.Find (p => p.go == obj);
		
		if (po != null)
			persistentObjects.Remove (po);
		
	}
	
	public void RemoveAllPersistentObjects ()
	{
		// Leaves changedTriggers alone and destroys no GameObject.
		persistentObjects.Clear ();
	}
	
	//--------
	// TRIGGERS
	
	public void ChangePersistentTrigger (string triggerID, bool triggerBool)
	{
		// triggerID must already be in persistentTriggers, because the next line reads pt.
		PersistentTrigger pt = persistentTriggers.Find (t => t.triggerID == triggerID);
		// Records a copy of the old value before the change, so a restore can undo this call.
		changedTriggers.Add (new PersistentTrigger { triggerID = pt.triggerID, triggerBool = pt.triggerBool });
		pt.triggerBool = triggerBool;
	}
	
	public void ResetAllResettableTriggers ()
	{
		List <PersistentTrigger> resettableTriggers = persistentTriggers.FindAll (t => t.resetAfterPatient);
		foreach (PersistentTrigger pt in resettableTriggers) {
			pt.triggerBool = false;
		}
	}
			
	public void RestoreAllChangedTriggers ()
	{		
		// Walks backwards so that, for a trigger changed several times, the oldest recorded value
		// is applied last. Going false, then true, then false records false and then true, and the
		// loop restores true and then false.
		for (int i = changedTriggers.Count - 1; i >= 0; i--) {
			PersistentTrigger pt = persistentTriggers.Find (t => t.triggerID == changedTriggers [i].triggerID);
			
			if (pt != null) {
				pt.triggerBool = changedTriggers [i].triggerBool;
			}
		}
		
		changedTriggers.Clear ();
	}

	/// <summary>
	/// Writes the bytes to fileName and replaces any existing file. On any exception it logs and
	/// returns false instead of throwing; the load methods ignore the result and read whatever
	/// local file exists.
	/// </summary>
	public bool ByteArrayToFile(string fileName, byte[] byteArray)
	{
		try
		{
			using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
			{
				fs.Write(byteArray, 0, byteArray.Length);
				return true;
			}
		}
		catch (Exception ex)
		{ 
			Debug.Log("Exception caught in process: {0}" + ex);
			return false;
		}
	}
}
