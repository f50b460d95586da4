/*
 * Sets itself as the static instance on Awake and initializes the Game Data Editor data manager
 * from "gde_data". Then, for five schemas in a fixed order, it fetches every key into a string
 * list and looks up each key's typed record into a matching value list, so index i of a key list
 * pairs with index i of its value list. If fetching the keys for a schema fails, it logs an error
 * and skips all the schemas after it, leaving their lists empty.
 */
using UnityEngine;
using System.Collections.Generic;
using GameDataEditor;

public class DatabaseInit : MonoBehaviour {
	
	[HideInInspector]
	public static DatabaseInit instance;
	
	[HideInInspector]
	public List<string> allPatientAttributes = new List<string>();
	[HideInInspector]
	public List<GDEpatientAttributesData> allPatientAttributesValues = new List<GDEpatientAttributesData>();
	
	[HideInInspector]
	public List<string> allPatientSheetInfo = new List<string>();
	[HideInInspector]
	public List<GDEpatientSheetInfoData> allPatientSheetInfoValues = new List<GDEpatientSheetInfoData>();
	
	[HideInInspector]
	public List<string> allDialogueTriggers = new List<string>();
	[HideInInspector]
	public List<GDEdialogueTriggersData> allDialogueTriggerValues = new List<GDEdialogueTriggersData>();
	
	[HideInInspector]
	public List<string> allBlockLists = new List<string>();
	[HideInInspector]
	public List<GDEblockListsData> allBlockListsValues = new List<GDEblockListsData>();
	
	[HideInInspector]
	public List<string> allRecipeLists  = new List<string>();
	[HideInInspector]
	public List<GDErecipeListsData> allRecipeListsValues = new List<GDErecipeListsData>();

	// ==========
	
	private void Awake () {
		instance = this;
		// Must come before every key fetch and record lookup below, since they all read from the
		// data manager.
		GDEDataManager.Init("gde_data", false);
		
		// The list is passed by ref so the fetched keys land in this field, and the early return
		// also skips every schema loaded after this one.
		if ( !GDEDataManager.GetAllDataKeysBySchema("patientAttributes", ref allPatientAttributes) ) {Debug.LogError("GDE DATABASE ERROR: Game Data Editor couldn't retrieve keys");return;}
		allPatientAttributes.ForEach(key => {
			GDEpatientAttributesData tmp;
			// The lookup's result is ignored, so one value is added for each key even if no record
			// is found, which keeps the key and value lists the same length.
			GDEDataManager.DataDictionary.TryGetCustom(key, out tmp);
			allPatientAttributesValues.Add( tmp );
		});

		if ( !GDEDataManager.GetAllDataKeysBySchema("patientSheetInfo", ref allPatientSheetInfo) ) {Debug.LogError("GDE DATABASE ERROR: Game Data Editor couldn't retrieve keys");return;}
		allPatientSheetInfo.ForEach(key => {
			GDEpatientSheetInfoData tmp;
			GDEDataManager.DataDictionary.TryGetCustom(key, out tmp);
			allPatientSheetInfoValues.Add( tmp );
		});
		
		if ( !GDEDataManager.GetAllDataKeysBySchema("dialogueTriggers", ref allDialogueTriggers) ) {Debug.LogError("GDE DATABASE ERROR: Game Data Editor couldn't retrieve keys");return;}
		allDialogueTriggers.ForEach(key => {	
			GDEdialogueTriggersData tmp;
			GDEDataManager.DataDictionary.TryGetCustom(key, out tmp);
			allDialogueTriggerValues.Add( tmp );
		});
		
		// Recipe lists load before block lists, so a failure here leaves the block lists empty as
		// well.
		if ( !GDEDataManager.GetAllDataKeysBySchema("recipeLists", ref allRecipeLists) ) {Debug.LogError("GDE DATABASE ERROR: Game Data Editor couldn't retrieve keys");return;}
		allRecipeLists.ForEach(key => {	
			GDErecipeListsData tmp;
			GDEDataManager.DataDictionary.TryGetCustom(key, out tmp);
			allRecipeListsValues.Add( tmp );
		});	
		
		if ( !GDEDataManager.GetAllDataKeysBySchema("blockLists", ref allBlockLists) ) {Debug.LogError("GDE DATABASE ERROR: Game Data Editor couldn't retrieve keys");return;}
		allBlockLists.ForEach(key => {	
			GDEblockListsData tmp;
			GDEDataManager.DataDictionary.TryGetCustom(key, out tmp);
			allBlockListsValues.Add( tmp );
		});
    }
}
