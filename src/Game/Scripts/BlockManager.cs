/*
 * Runs a patient's treatment as a sequence of recipes, where each recipe is a list of blocks that
 * are spawned in numbered spawn groups and unlocked in numbered unlock groups. LoadActRecipeLists
 * builds recipeList for the current act, PrepareRecipe takes its first entry as activeRecipe, and
 * ExecuteRecipe starts ExecuteRecipeRoutine. That routine spawns groups through ExecuteBlock and
 * ExecuteBlockMethod and unlocks one unlock group at a time. Symptoms report back through
 * SymptomCured, and CureBlock marks blocks cured, advances blocks-cured challenges and sets
 * unlockGroupCured, which the routine polls before moving on. The routine and CureBlock share
 * currentSpawnGroup, currentUnlockGroup, unlockGroupCured and blocksBeingCured. A debug test
 * machine, toggled with the return key, can replace the act's recipe data with one typed-in
 * recipe.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using GameDataEditor;
using AdvancedInspector;
using System;
using TMPro;
using UnityEngine.EventSystems;
#pragma warning disable CS0168 // Variable is declared but never used

public partial class BlockManager : MonoBehaviour {
    /// <summary>
    /// Set in Awake to the running component, so other scripts can reach this manager without
    /// holding a reference.
    /// </summary>
    [HideInInspector]
    public static BlockManager instance;

    /// <summary>
    /// The recipe being played. PrepareRecipe takes it from recipeList[0], and the routine and
    /// CureBlock read its blocks. The loops in ExecuteRecipeRoutine stop waiting once it becomes
    /// null.
    /// </summary>
    public Recipe activeRecipe= new Recipe();
    [HideInInspector]
    public List<Recipe> recipeList = new List<Recipe>();
    [HideInInspector]
    public GameObject despawnCloud;
    [HideInInspector]
    public List<AttachmentArea> persistentAttachmentAreas= new List<AttachmentArea>();
    [HideInInspector]
    public List<GameObject> spawnedSymptoms = new List<GameObject>();
    /// <summary>
    /// One entry per act, looked up by its act field. ParseTestMachineInput instead indexes it by
    /// currentAct - 1, so that entry must belong to the current act.
    /// </summary>
    public List<ActRecipeList> actRecipeLists = new List<ActRecipeList>();

    private DatabaseInit databaseInit;
    private WunderTool wunderTool;
    private PatientManager patientManager;
    private SymptomManager symptomManager;
    private ObjectSpawner objectSpawner;
    private PlayMakerFSM kordelFSM;
    private IKManager ikManager;
    private EdibleManager edibleManager;
    private DialogueManager dialogueManager;
    private HealthManager healthManager;
    private BirdManager birdManager;
    private PatientAnimation patientAnimation;
    private SavegameSystem savegameSystem;

    private int symptomAmountMemory;
    /// <summary>
    /// Spawn group currently on screen. It starts at 0 in each run and only moves forward once
    /// every block in the group is cured.
    /// </summary>
    private int currentSpawnGroup;
    /// <summary>
    /// Unlock group the routine is waiting on. It starts at 1 and is incremented by the routine
    /// after the group counts as cured; CureBlock compares against it to decide which blocks count.
    /// </summary>
    private int currentUnlockGroup;
    /// <summary>
    /// Handshake flag between CureBlock, or SetUnlockGroupCured, and the routine. The routine
    /// resets it when it unlocks a group and waits until it turns true.
    /// </summary>
    private bool unlockGroupCured = false;

    #region TEST_MACHINE_ELEMENTS
    [HideInInspector]
    public GameObject testMachine;
    [HideInInspector]
    public TextMeshProUGUI testMachineInput;
    [HideInInspector]
    public TMP_Dropdown dropdownAct;
    [HideInInspector]
    public TMP_Dropdown dropdownPosition;
    [HideInInspector]
    public bool testMachineEnabled = false;
    private bool testMachineIsOpened = false;
    [HideInInspector]
    public List<string> inputList = new List<string>();
    [HideInInspector]
    public int testMachineAct = 1;
    [HideInInspector]
    public int testMachinePosition = 1;
    [HideInInspector]
    public GameObject recipeIDText;
    #endregion

    #region BREAK
    /// <summary>
    /// While true, ExecuteRecipeRoutine spins at the top of each unlock-group iteration. The
    /// StartBreak block method sets it and StopBreak clears it.
    /// </summary>
    private bool breakIsOn = false;
    #endregion

    #region BLOCKS_CURED_CHALLENGES
    [HideInInspector]
    public List<BlocksCuredChallenge> blocksCuredChallenges = new List<BlocksCuredChallenge>();
    #endregion

    #region UNLOCK_GROUP
    /// <summary>
    /// Blocks whose CureBlock coroutine is running. UnlockBlock and SymptomCuredRoutine check it so
    /// the same block is not cured by two coroutines at once.
    /// </summary>
    private List<Block> blocksBeingCured = new List<Block>();
    #endregion

    /// <summary>
    /// Overrides the group counter the routine compares against. The routine still adds one after
    /// the group it waits on counts as cured.
    /// </summary>
    public void SetCurrentUnlockGroup(int value) {
        currentUnlockGroup = value;
    }

    /// <summary>
    /// Releases the routine's wait at the end of the current unlock group without going through
    /// CureBlock.
    /// </summary>
    public void SetUnlockGroupCured() {
        unlockGroupCured = true;
    }

    #region MONOBEHAVIOR_METHODS
    /// <summary>
    /// Assigned in Awake so the instance already exists when other components read it in their
    /// Start.
    /// </summary>
    void Awake() {
        instance = this;
    }
    /// <summary>
    /// Caches the other managers' singletons in Start, after every Awake has run, so their instance
    /// fields are already set. kordelFSM is found by scene object name.
    /// </summary>
    void Start() {
        databaseInit = DatabaseInit.instance;
        wunderTool = WunderTool.instance;
        patientManager = PatientManager.instance;
        symptomManager = SymptomManager.instance;
        objectSpawner = ObjectSpawner.instance;
        ikManager = IKManager.instance;
        healthManager = HealthManager.instance;
        edibleManager = EdibleManager.instance;
        birdManager = BirdManager.instance;
        patientAnimation = PatientAnimation.instance;
        dialogueManager = DialogueManager.instance;
        savegameSystem = SavegameSystem.instance;
        kordelFSM = GameObject.Find("curtain-paw").GetComponent<PlayMakerFSM>();
    }
    void Update() {
        #region TEST_MACHINE_HANDLING
        // Toggles only when debugs are on and the patient editor is off. Return either opens the
        // panel, or closes it and applies the typed text.
        if(patientManager.debugsEnabled && Input.GetKeyDown("return") && patientManager.patientEditorEnabled == false) {
            if(testMachineIsOpened == true) {
                testMachineIsOpened = false;

                // An empty text field closes the panel and leaves the current recipe data alone.
                if(testMachineInput.text != string.Empty) {
                    ParseTestMachineInput(testMachineInput.text);
                }
                testMachine.SetActive(false);
            } else {
                // The position list is rebuilt before showing the panel so it matches the
                // currently selected act.
                RefreshTestMachinePositionDropdown();
                testMachineIsOpened = true;
                testMachine.SetActive(true);
                EventSystem.current.SetSelectedGameObject(testMachine);
            }
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// Builds one label per recipe of the selected act in the form act_index, then selects the
    /// first. For example, act 2 with three recipes gives 2_1, 2_2 and 2_3.
    /// </summary>
    public void RefreshTestMachinePositionDropdown() {
        dropdownPosition.ClearOptions();
        List<string> positionOptions = new List<string>();
        ActRecipeList actRecipeList = actRecipeLists.Find(a => a.act == testMachineAct);
        for(int i = 0; i < actRecipeList.recipeList.Count; i++) {
            positionOptions.Add(testMachineAct + "_" + (i + 1));
        }

        dropdownPosition.AddOptions(positionOptions);
        dropdownPosition.value = 0;
    }

    /// <summary>
    /// Dropdown values are 0-based, so value 0 becomes act 1. The compartment style follows the
    /// act, and the position list is rebuilt for it.
    /// </summary>
    public void TestMachineActDropdown(int value) {
        testMachineAct = value+1;
        patientManager.ChangeCompartmentStyle(testMachineAct);
        RefreshTestMachinePositionDropdown();
    }

    public void TestMachinePositionDropdown(int value) {
        testMachinePosition = value+1;
    }
    #region TEST_MACHINE
    /// <summary>
    /// Splits quoted, comma-separated block strings into inputList. For example, "A","B","C"
    /// becomes $A$,$B$,$C$, then $A§B§C$, then A§B§C, then the list A, B, C. Commas inside a quoted
    /// string survive because only the quote-comma-quote sequence becomes a separator. The act's
    /// recipe data is then replaced with this one recipe.
    /// </summary>
    private void ParseTestMachineInput(string rawInput) {
        // The typed recipe replaces the whole act's list, so play restarts at position 1.
        patientManager.currentPosition = 1;
        testMachineEnabled = true;
        rawInput = rawInput.Replace('"', '$');
        rawInput = rawInput.Replace("$,$", "§");
        rawInput = rawInput.Replace("$", string.Empty);
        inputList = rawInput.Split('§').ToList();

        int currentAct = patientManager.currentAct;

        // Both database lists are cleared and given one entry each, so the name currentAct_1 and
        // its block list sit at the same index 0.
        databaseInit.allRecipeLists.Clear();
        databaseInit.allRecipeLists.Add(currentAct + "_" + 1);

        // The act's name list is reduced to the single generated name so LoadActRecipeLists finds
        // only this recipe.
        actRecipeLists[currentAct-1].recipeList.Clear();
        actRecipeLists[currentAct - 1].recipeList.Add(currentAct + "_" + 1);

        databaseInit.allRecipeListsValues.Clear();
        GDErecipeListsData tData = new GDErecipeListsData
        {
            blockList = inputList
        };
        databaseInit.allRecipeListsValues.Add(tData);

        healthManager.SteinInit();
    }
    #endregion

    #region PREPARE_RECIPE
    /// <summary>
    /// Rebuilds recipeList from the current act's recipe names. Enabled shuffle ranges reorder only
    /// their own slice, and recipes before the current position are then dropped.
    /// </summary>
    public void LoadActRecipeLists() {
        recipeList.Clear();
        ActRecipeList actRecipeList = actRecipeLists.Find(a => a.act == patientManager.currentAct);

        if(testMachineEnabled == false && actRecipeList.shuffleRanges.Count > 0) {
            foreach(RecipeShuffleRange recipeShuffleRange in actRecipeList.shuffleRanges) {
                if(!recipeShuffleRange.isEnabled) { continue; }
                // Shuffle bounds are 1-based and inclusive. A range of 3 to 6 gives GetRange(2,
                // 4), which covers entries 3 through 6. The slice is removed, shuffled and
                // reinserted at the same index, so only its order changes. The stored list is
                // changed in place, so later calls start from the shuffled order. A range past the
                // end of the list throws.
                List<string> temp = actRecipeList.recipeList.GetRange(recipeShuffleRange.shuffleRange.min-1, (recipeShuffleRange.shuffleRange.max - recipeShuffleRange.shuffleRange.min)+1);

                actRecipeList.recipeList.RemoveRange(recipeShuffleRange.shuffleRange.min-1, (recipeShuffleRange.shuffleRange.max - recipeShuffleRange.shuffleRange.min) + 1);
                temp.Shuffle();
                actRecipeList.recipeList.InsertRange(recipeShuffleRange.shuffleRange.min-1, temp);
            }
        }
        recipeList = ParseRecipeList(actRecipeList.recipeList);
        // Position 4 removes the first three recipes so recipe 4 comes first. Position 0 is
        // skipped because RemoveRange with a count of -1 would throw.
        if(patientManager.currentPosition != 0) {
            recipeList.RemoveRange(0, patientManager.currentPosition-1);
        }

    }

    /// <summary>
    /// Raise-only update, so feeding blocks in any order leaves the highest unlock group seen.
    /// </summary>
    private void SetHighestUnlockGroup(Recipe recipe, int newGroup) {
        if(newGroup > recipe.highestUnlockGroup) {
            recipe.highestUnlockGroup = newGroup;
        }
    }

    /// <summary>
    /// Raise-only update of the highest spawn group, which CureBlock compares against to detect the
    /// final spawn group.
    /// </summary>
    private void SetHighestSpawnGroup(Recipe recipe, int newGroup) {
        if(newGroup > recipe.highestSpawnGroup) {
            recipe.highestSpawnGroup = newGroup;
        }
    }

    /// <summary>
    /// Chooses activeRecipe. A reload from the database happens for the test machine, after a
    /// patient death or during the epilogue. Otherwise the head of the existing recipeList is used,
    /// since CureBlock has already removed the finished recipe. An empty list logs an error and
    /// leaves activeRecipe unchanged.
    /// </summary>
    public void PrepareRecipe(bool patientWasDead) {
        if(recipeList.Count > 0) {

            if(testMachineEnabled == true || patientWasDead == true || patientManager.epilogueIsActive) {
                if(testMachineEnabled == true) {
                    patientManager.currentPosition = 1;
                }
                LoadActRecipeLists();
            }
            activeRecipe = recipeList[0];
        } else {
            Debug.LogError("ERROR: Tried to prepare recipe but recipeList was empty");
        }

        // The ID label shows the recipe ID normally and x while the test machine is active.
        if(recipeIDText.GetComponent<TextMeshProUGUI>() != null) {
            recipeIDText.GetComponent<TextMeshProUGUI>().text = testMachineEnabled == false ? activeRecipe.recipeID : "x";
        }
    }
    #endregion

    #region EXECUTE_RECIPE
    /// <summary>
    /// StopAllCoroutines ends any earlier run of the routine, along with pending CureBlock and
    /// SymptomCuredRoutine coroutines on this component, so only one run drives the shared group
    /// counters.
    /// </summary>
    public void ExecuteRecipe() {
        StopAllCoroutines();
        StartCoroutine(ExecuteRecipeRoutine());
    }

    #region BREAK
    public void StartBreak() {
        breakIsOn = true;
    }

    public void StopBreak() {
        breakIsOn = false;
    }
    #endregion

    /// <summary>
    /// Drives one recipe. It spawns spawn group 0, then for each unlock group from 1 up to
    /// highestUnlockGroup, it spawns further spawn groups when theirs are cured, waits for the
    /// kordel and hidden-symptom steps, unlocks the group's blocks, and waits until
    /// unlockGroupCured turns true.
    /// </summary>
    public IEnumerator ExecuteRecipeRoutine() {

        // Attachment areas are switched off and faded over 5 seconds at the start of each recipe.
        foreach(AttachmentArea attachmentArea in persistentAttachmentAreas) {
            attachmentArea.areaIsEnabled = false;
            attachmentArea.GetComponent<SpriteFader>().FadeOut(5.0f, 0.0f);
        }

        // Clears cure guards left over from the previous recipe.
        blocksBeingCured.Clear();

        // Lets the wax bomb fire at most once per recipe run.
        bool frustrationWaxlingsStarted = false;
        currentSpawnGroup = 0;
        currentUnlockGroup = 1;
        unlockGroupCured = false;
        SpawnNextSpawnGroup();

        while(activeRecipe != null && currentUnlockGroup <= activeRecipe.highestUnlockGroup) {
            while(breakIsOn) {
                yield return new WaitForEndOfFrame();
            }

            while(activeRecipe != null && healthManager.glowButtonWaiting) {
                yield return new WaitForEndOfFrame();
            }
            // When every block of the current spawn group is cured, the next group is spawned. For
            // example, group 0 with two blocks, both cured, spawns group 1. An empty group counts
            // as cured because 0 equals 0. At most one spawn group advances per iteration.
            int spawnGroupBlocksAmount = activeRecipe.blocks.FindAll(b => b.spawnGroup == currentSpawnGroup).Count;
            int spawnGroupCuredBlocksAmount = activeRecipe.blocks.FindAll(b => b.spawnGroup == currentSpawnGroup && b.isCured == true).Count;
            if(spawnGroupBlocksAmount == spawnGroupCuredBlocksAmount) {
                currentSpawnGroup++;
                SpawnNextSpawnGroup();
            }

            // Only spawned, still locked and uncured blocks of the current unlock group are
            // unlocked.
            List<Block> blocksToUnlock = activeRecipe.blocks.FindAll(b => b.unlockGroup == currentUnlockGroup && b.isSpawned == true && b.isCured == false && b.isUnlocked == false);
            // The kordel and hidden-symptom steps run only for a ready patient, and only when none
            // of the blocks to unlock carries one of the three entry markers in its config parts.
            if(patientManager.patientStatus == "ready" && blocksToUnlock.Find(b => b.configParts.Contains("GO")|| b.configParts.Contains("0xPatientEntry") || b.configParts.Contains("➡\uFE0F")) == null) {
                // Kordel states move from init to active here. The routine then waits until
                // something else reports activated.
                if(symptomManager.kordelState == "init") {
                    symptomManager.kordelState = "active";
                    wunderTool.WundertoolSwitch("hand");
                    kordelFSM.SendEvent("initKordel");

                    while(symptomManager.kordelState != "activated") {
                        yield return new WaitForEndOfFrame();
                    }
                }
                // With hidden symptoms pending and no autodetect, the tool switches to lupe with
                // 2.3 as the second argument when the kordel has just been activated, and 0
                // otherwise. The routine then waits until no hidden symptom is left.
                if(symptomManager.hiddenSymptomAmount > 0 && symptomManager.hiddenSymptomsStatus != "autodetect") {
                    wunderTool.WundertoolSwitch("lupe", symptomManager.kordelState == "activated" ? 2.3f : 0.0f);
                    while(symptomManager.hiddenSymptomAmount != 0) {
                        yield return new WaitForEndOfFrame();
                    }
                } else if(symptomManager.hiddenSymptomsStatus == "autodetect") {
                    while(symptomManager.hiddenSymptomAmount != 0) {
                        yield return new WaitForEndOfFrame();
                    }
                    symptomManager.hiddenSymptomsStatus = string.Empty;
                }
            }

            yield return new WaitForEndOfFrame();
            // A group with nothing to unlock counts as cured immediately, so the loop moves
            // straight on.
            if(blocksToUnlock.Count == 0) {
                unlockGroupCured = true;
            } else {
                unlockGroupCured = false;
                foreach(Block block in blocksToUnlock) {
                    UnlockBlock(block);
                }

                // The wax bomb needs at least four patient deaths, a ready patient and unlock
                // group 2 or later. It never fires in acts 1 and 2, fires in act 3 only from
                // position 18 on, and always fires in later acts.
                if(patientManager.patientDeathCounter >= 4 && frustrationWaxlingsStarted == false && patientManager.patientStatus == "ready" && currentUnlockGroup >= 2) {
                    bool triggerWaxBomb = true;
                    if(patientManager.currentAct < 3) {
                        triggerWaxBomb = false;
                    } else if(patientManager.currentAct == 3 && patientManager.currentPosition < 18) {
                        triggerWaxBomb = false;
                    }
                    if(triggerWaxBomb) {
                        frustrationWaxlingsStarted = true;
                        WaxManager.instance.TriggerWaxBomb();
                    }
                }
            }
            // Waits for CureBlock or SetUnlockGroupCured to mark the group cured, or for the
            // recipe to be cleared.
            while(activeRecipe != null && unlockGroupCured == false) {
                yield return new WaitForEndOfFrame();
            }
            currentUnlockGroup++;
        }
    }

    /// <summary>
    /// Runs ExecuteBlock on every block of currentSpawnGroup. A group with no blocks spawns
    /// nothing.
    /// </summary>
    private void SpawnNextSpawnGroup() {
        List<Block> blocksToSpawn = new List<Block>();
        blocksToSpawn = activeRecipe.blocks.FindAll(b => b.spawnGroup == currentSpawnGroup);
        foreach(Block block in blocksToSpawn) {
            ExecuteBlock(block);
        }
    }

    /// <summary>
    /// Unlocks every live object of the block, marks the block unlocked and switches to its tool if
    /// one is set. A block with no objects, with at least one persistent object, or with all
    /// objects destroyed is cured at once. Any other block waits for SymptomCured to empty its
    /// object list.
    /// </summary>
    private void UnlockBlock(Block blockToUnlock) {
        for(int i = 0; i < blockToUnlock.blockObjects.Count; i++) {
            if(blockToUnlock.blockObjects[i] != null) {
                blockToUnlock.blockObjects[i].GetComponent<StatusManager>().UnlockSymptom();
            }
        }
        blockToUnlock.isUnlocked = true;

        if(blockToUnlock.toolNeeded != string.Empty) {
            wunderTool.WundertoolSwitch(blockToUnlock.toolNeeded);
        }

        if(blockToUnlock.blockObjects.Count == 0 || blockToUnlock.blockObjects.FindAll(s => s != null && s.GetComponent<StatusManager>().isPersistent == true).Count > 0 || blockToUnlock.blockObjects.FindAll(s => s == null).Count == blockToUnlock.blockObjects.Count) {
            if(!blocksBeingCured.Contains(blockToUnlock)) {
                StartCoroutine(CureBlock(blockToUnlock));
            }
        }
    }

    #endregion

    #region BLOCK_EXECUTION
    /// <summary>
    /// Spawns one block. A block whose required triggers do not all match the savegame is skipped.
    /// Otherwise its steps are looked up and executed, and potential symptoms are spawned when the
    /// last step asks for them.
    /// </summary>
    private void ExecuteBlock(Block block) {
        bool conditionsMet = true;
        if(block.requiredDeltaConditions.Count != 0) {
            foreach(SavegameSystem.PersistentTrigger trigger in block.requiredDeltaConditions) {
                if(savegameSystem.persistentTriggers.Find(trig => trig.triggerID == trigger.triggerID).triggerBool != trigger.triggerBool) {
                    conditionsMet = false;
                }
            }
        }
        // A skipped block is marked spawned, unlocked and cured in one go. If it is the only block
        // in its unlock group and the final unlock group is reached, UnlockBlock runs on it; with
        // no objects, that starts CureBlock so the recipe can still finish.
        if(conditionsMet == false) {
            block.isSpawned = true;
            block.isUnlocked = true;
            block.isCured = true;
            if(activeRecipe.blocks.FindAll(b => b.unlockGroup == block.unlockGroup).Count == 1 && currentUnlockGroup >= activeRecipe.highestUnlockGroup) {
                UnlockBlock(block);
            }
            return;
        }

        bool spawnObjects = false;
        int step = 1;
        List<GDEblockListsData> blockSteps = new List<GDEblockListsData>();
        bool stepsLeft = true;
        // Collects database steps keyed method_s1, method_s2 and so on until the first gap. If
        // X_s1 and X_s2 exist but X_s3 does not, two steps run, and an X_s4 after the gap is
        // ignored.
        while(stepsLeft) {
            if(databaseInit.allBlockListsValues.Find(b => b.Key == block.chosenMethod + "_s" + step) != null) {
                blockSteps.Add(databaseInit.allBlockListsValues.Find(b => b.Key == block.chosenMethod + "_s" + step));
                step++;
            } else {
                stepsLeft = false;
            }
        }

        string actualBlockMethod = block.chosenMethod;
        if(blockSteps.Count > 0) {
            foreach(GDEblockListsData item in blockSteps) {
                actualBlockMethod = item.method;
                // Only the last step's return value is kept, so potential symptoms spawn only if
                // the final step asks for them.
                spawnObjects = ExecuteBlockMethod(actualBlockMethod, item.parameters, block);
            }
        } else {
            // Without database steps, chosenMethod runs directly with no parameters and its result
            // is ignored.
            ExecuteBlockMethod(actualBlockMethod, null, block);
        }
        if(spawnObjects == true) {
            symptomManager.PotentialSymptomSpawner(block.actualSpawnAmount, block);
        }
        block.isSpawned = true;
        // The tool is read from the first object, so blocks with no objects keep their previous
        // toolNeeded.
        if(block.blockObjects.Count != 0) {
            block.toolNeeded = GetToolNeeded(block);
        }
    }

    /// <summary>
    /// Dispatches one block method by name. It returns true only for AddPotentialSymptom, which
    /// tells ExecuteBlock to spawn potential symptoms. Any method other than the ornament or
    /// treasure spawns resets that symbiotic chain, so only consecutive blocks of the same kind
    /// share one chain.
    /// </summary>
    private bool ExecuteBlockMethod(string chosenMethod, List<string> blockStepParameters, Block block) {
        int blockIndex = activeRecipe.blocks.FindIndex(b => b == block);
        bool spawnObjects = false;
        if(chosenMethod != "SpawnOrnamentSymptoms") {
            symptomManager.ResetSymbioticSpawnChain("ornament");
        }

        if(chosenMethod != "SpawnTreasureSymptoms") {
            symptomManager.ResetSymbioticSpawnChain("treasure");
        }

        switch(chosenMethod) {
            case "EmptyBlock":
                break;
            case "PatientEntry":
                // Special marker symptoms all attach to slot-head-1 with zero rotation, offset and
                // sorting order.
                symptomManager.SpawnSymptom("special/patient-entry-symptom", GameObject.Find("slot-head-1"), "0/0", new Vector2(0, 0), 0, "visible", false, false, block);
                break;
            case "PatientExit":
                symptomManager.SpawnSymptom("special/patient-exit-symptom", GameObject.Find("slot-head-1"), "0/0", new Vector2(0, 0), 0, "visible", false, false, block);
                break;
            case "Cured":
                symptomManager.SpawnSymptom("special/cured-symptom", GameObject.Find("slot-head-1"), "0/0", new Vector2(0, 0), 0, "visible", false, false, block);
                break;
            case "CuredX":
                symptomManager.SpawnSymptom("special/cured-x-symptom", GameObject.Find("slot-head-1"), "0/0", new Vector2(0, 0), 0, "visible", false, false, block);
                break;
            case "PauseBlock":
                GameObject pauseSymptom = symptomManager.SpawnSymptom("special/pause-symptom", GameObject.Find("slot-head-1"), "0/0", new Vector2(0, 0), 0, "visible", false, false, block);
                PlayMakerFSM fsm = pauseSymptom.GetComponent<PlayMakerFSM>();
                // Parsed with the invariant culture so a value like 1.5 reads the same under every
                // system locale.
                fsm.FsmVariables.GetFsmFloat("pauseTime").Value = float.Parse(block.configParts[1], System.Globalization.CultureInfo.InvariantCulture);
                break;
            case "AddPotentialSymptom":
                symptomManager.AddPotentialSymptomParser(blockStepParameters, block.visibility);
                spawnObjects = true;
                break;
            case "SpawnSingleSymptom":
                int sortingOrder = 0;
                // Sorting order comes in steps of 250, so an override of 2 gives 500. An override
                // of 0 keeps the default of 0.
                if(block.overrideSortingOrder != 0) {
                    sortingOrder = 250 * block.overrideSortingOrder;
                }
                symptomManager.SpawnSymptom(block.symName, block.attachmentSlot, block.symbioticRotation, block.symbioticOffset, sortingOrder, block.visibility, block.flipX, block.flipY, block);
                break;
            case "SpawnTreasureSymptoms":
                // The target block is counted backwards from this block. At index 5 with the
                // default target index 1, block 4 is used.
                Block symTargetBlockTreasure = activeRecipe.blocks[(blockIndex- block.symBlockTargetIndex)];
                symptomManager.SpawnSymbioticSymptoms("treasure", block.symName, block, symTargetBlockTreasure, block.symbioticRotation, block.symbioticOffset, block.listID);
                break;
            case "SpawnOrnamentSymptoms":
                Block symTargetBlockOrnament = activeRecipe.blocks[(blockIndex- block.symBlockTargetIndex)];
                symptomManager.SpawnSymbioticSymptoms("ornament", block.symName, block, symTargetBlockOrnament, block.symbioticRotation, block.symbioticOffset, block.listID);
                break;
            case "SpawnObjects":
                objectSpawner.SpawnObjects(block.configParts[1], block.actualSpawnAmount, block, true, Vector3.zero, block.flipX, block.flipY);
                break;
            case "SpawnObjectsPatient":
                objectSpawner.SpawnObjectsPatient(block.configParts[1], block, block.configParts[2], int.Parse(block.configParts[3]));
                break;
            case "SpawnEdibles":
                edibleManager.StartEdibleChallenge(block.configParts[1], int.Parse(block.configParts[2]), block);
                break;
            case "IKChallenge":
                // The IK parameter must hold at least three hyphen-separated parts, so a-b-c gives
                // a, b and c; fewer parts throws.
                string[] ikParams = block.configParts[1].Split('-');
                ikManager.StartIKChallenge(ikParams[0], ikParams[1], ikParams[2], block);
                break;
            case "BirdLetter":
                birdManager.StartBird(block.configParts[1], block);
                break;
            case "DialogueBlockList":
                dialogueManager.SpawnDialogueSymptom(block.dialogueOwner, block.dialogueParts, block, "list", block.dialogueAnimationInfo, block.dialogueStartDelay);
                break;
            case "DialogueBlockShuffled":
                dialogueManager.SpawnDialogueSymptom(block.dialogueOwner, block.dialogueParts, block, "shuffled", block.dialogueAnimationInfo, block.dialogueStartDelay);
                break;
            case "DialogueBlockTrigger":
                // Hyphens become underscores, so x-y is passed as x_y.
                dialogueManager.SpawnTriggerDialogueSymptom(block.configParts[1].Replace('-', '_'), block);
                break;
            case "SpecialEvent":
                GameObject specialEventObject = symptomManager.SpawnSymptom("special/event-symptom", GameObject.Find("slot-head-1"), "0/0", new Vector2(0, 0), 0, "visible", false, false, block);
                specialEventObject.GetComponent<PlayMakerFSM>().FsmVariables.GetFsmString("eventName").Value = block.configParts[1];
                break;
            case "Animation":
                // P targets the patient animation and S targets the skeleton held by the health
                // manager. Config parts 2 to 4 are the track number, the animation key and the
                // loop flag. Any other letter does nothing.
                switch(block.configParts[1]) {
                    case "P":
                        int trackNrP = int.Parse(block.configParts[2]);
                        string animationKeyP = block.configParts[3];
                        bool loop = Boolean.Parse(block.configParts[4]);
                        patientAnimation.SetAnimation(trackNrP, animationKeyP, loop, 0.0f);
                        break;
                    case "S":
                        int trackNrS = int.Parse(block.configParts[2]);
                        string animationKeyS = block.configParts[3];
                        bool loopS = Boolean.Parse(block.configParts[4]);
                        healthManager.steinSkel.state.SetAnimation(trackNrS, animationKeyS, loopS);
                        break;
                }
                break;
            case "Music":
                GameObject symptomObject = symptomManager.SpawnSymptom("special/music-symptom", GameObject.Find("slot-head-1"), "0/0", new Vector2(0, 0), 0, "visible", false, false, block);
                symptomObject.GetComponent<PlayMakerFSM>().FsmVariables.GetFsmString("instrument").Value = block.configParts[1];
                break;
            case "AnimationMode":
                // Mode names map one-to-one onto AnimationMode values. An unknown name leaves the
                // current mode unchanged.
                switch(block.configParts[1]) {
                    case "normal":
                        patientAnimation.ChangePatientAnimationMode(PatientAnimation.AnimationMode.Normal);
                        break;
                    case "nervous":
                        patientAnimation.ChangePatientAnimationMode(PatientAnimation.AnimationMode.Nervous);
                        break;
                    case "dancing":
                        patientAnimation.ChangePatientAnimationMode(PatientAnimation.AnimationMode.Dancing);
                        break;
                    case "quack1":
                        patientAnimation.ChangePatientAnimationMode(PatientAnimation.AnimationMode.Quack1);
                        break;
                    case "jumpy":
                        patientAnimation.ChangePatientAnimationMode(PatientAnimation.AnimationMode.Jumpy);
                        break;
                    case "sleeping":
                        patientAnimation.ChangePatientAnimationMode(PatientAnimation.AnimationMode.Sleeping);
                        break;
                    case "conspiracy":
                        patientAnimation.ChangePatientAnimationMode(PatientAnimation.AnimationMode.Conspiracy);
                        break;
                    case "quack":
                        patientAnimation.ChangePatientAnimationMode(PatientAnimation.AnimationMode.Quack);
                        break;
                    case "drunken":
                        patientAnimation.ChangePatientAnimationMode(PatientAnimation.AnimationMode.Drunken);
                        break;

                    case "quack-boss-1":
                        patientAnimation.ChangePatientAnimationMode(PatientAnimation.AnimationMode.QuackBoss1);
                        break;
                    case "quack-boss-2":
                        patientAnimation.ChangePatientAnimationMode(PatientAnimation.AnimationMode.QuackBoss2);
                        break;
                    case "quack-boss-3":
                        patientAnimation.ChangePatientAnimationMode(PatientAnimation.AnimationMode.QuackBoss3);
                        break;
                    case "quack-boss-4":
                        patientAnimation.ChangePatientAnimationMode(PatientAnimation.AnimationMode.QuackBoss4);
                        break;

                    case "quack-boss-5":
                        patientAnimation.ChangePatientAnimationMode(PatientAnimation.AnimationMode.QuackBoss5);
                        break;
                    case "shady":
                        patientAnimation.ChangePatientAnimationMode(PatientAnimation.AnimationMode.Shady);
                        break;
                }
                break;
            case "StartBreak":
                // Sets breakIsOn, so the recipe routine pauses at its next iteration until
                // StopBreak is called.
                StartBreak();
                break;
        }
        return spawnObjects;
    }
    #endregion

    #region UNLOCK_METHODS
    /// <summary>
    /// Looks up the spawned instrument by its clone name and restarts it with the given symptom.
    /// Unknown instrument names do nothing.
    /// </summary>
    public void UnlockMusicSymptom(GameObject symptom, string instrument) {
        switch(instrument) {
            case "pollen-nose":
                GameObject.Find("pollen-nose(Clone)").GetComponent<InstrumentManager>().RestartInstrument(symptom);
                break;
            case "piano-mouth":
                GameObject.Find("piano-mouth(Clone)").GetComponent<InstrumentManager>().RestartInstrument(symptom);
                break;
            case "dagger-harp":
                GameObject.Find("dagger-harp(Clone)").GetComponent<InstrumentManager>().RestartInstrument(symptom);
                break;
            case "hermit-crabs":
                GameObject.Find("hermit-crabs(Clone)").GetComponent<InstrumentManager>().RestartInstrument(symptom);
                break;
            case "medals":
                GameObject.Find("medals(Clone)").GetComponent<InstrumentManager>().RestartInstrument(symptom);
                break;
        }
    }
    #endregion

    /// <summary>
    /// Reads the tool from the first block object's StatusManager; ExecuteBlock calls this only
    /// when the list is non-empty.
    /// </summary>
    private string GetToolNeeded(Block block) {
        string toolName = block.blockObjects[0].GetComponent<StatusManager>().toolNeeded;
        return toolName;
    }

    #region CURE_BLOCK
    public void SymptomCured(GameObject symptom, Block block) {
        StartCoroutine(SymptomCuredRoutine(symptom, block));
    }

    /// <summary>
    /// Removes the cured symptom from its block, then waits one frame so other symptoms cured in
    /// the same frame are removed too. The block is cured once its list is empty and no CureBlock
    /// is already running for it. A symptom without a block only logs a warning.
    /// </summary>
    public IEnumerator SymptomCuredRoutine(GameObject symptom, Block block) {
        if(block != null) {
            block.blockObjects.Remove(symptom);
            yield return new WaitForEndOfFrame();
            if(block.blockObjects.Count == 0 && !blocksBeingCured.Contains(block)) {
                StartCoroutine(CureBlock(block));
            }
        } else {
            Debug.LogWarning("Warning: Cured symptom that was not in block");
        }
    }

    /// <summary>
    /// Registers a challenge that sends blocks-cured to the symptom's object-manager FSM after the
    /// given number of further blocks is cured.
    /// </summary>
    public void StartBlocksCuredChallenge(GameObject symptom, int blocksToCure) {
        BlocksCuredChallenge tChallenge = new BlocksCuredChallenge()
        {
            fsm = PlayMakerFSM.FindFsmOnGameObject(symptom, "object-manager"),
            blocksToCure = blocksToCure,
            blocksCured = 0
        };
        blocksCuredChallenges.Add(tChallenge);
    }

    /// <summary>
    /// Removes the first challenge whose FSM lives on the given symptom; an unknown symptom is
    /// ignored.
    /// </summary>
    public void StopBlocksCuredChallenge(GameObject symptom) {
        if(blocksCuredChallenges.Find(b => b.fsm.gameObject == symptom) != null) {
            blocksCuredChallenges.Remove(blocksCuredChallenges.Find(b => b.fsm.gameObject == symptom));
        }
    }

    /// <summary>
    /// Marks a block cured, updates blocks-cured challenges and, when the current unlock group is
    /// complete, flags it for the routine. After the last unlock group of the final spawn group, it
    /// also ends the recipe and moves to the next patient.
    /// </summary>
    private IEnumerator CureBlock(Block blockToCure) {
        if(blockToCure == null || activeRecipe == null) {
            yield break;
        }
        // The guard is set before the one-frame wait so calls arriving in the same frame do not
        // start a second cure.
        blocksBeingCured.Add(blockToCure);
        yield return new WaitForEndOfFrame();
        if(blockToCure == null) {
            yield break;
        }
        // A block that still has live objects, none of them persistent, is not cured yet. The
        // guard is removed so a later call can try again.
        if(blockToCure.blockObjects.FindAll(b => b != null && b.GetComponent<StatusManager>() != null && b.GetComponent<StatusManager>().isPersistent == true).Count == 0 && blockToCure.blockObjects.FindAll(b => b != null).Count != 0) {
            blocksBeingCured.Remove(blockToCure);
            yield break;
        } else {
            blockToCure.isCured = true;
            List<BlocksCuredChallenge> challengesToRemove = new List<BlocksCuredChallenge>();
            // The first cure after a challenge starts only sets ownBlockWasCured; later cures
            // count. With blocksToCure 2, the first cure is skipped, the second makes 1, and the
            // third makes 2, which sends the event. Challenges are removed after the loop because
            // removing during foreach would throw.
            foreach(BlocksCuredChallenge challenge in blocksCuredChallenges) {
                if(challenge != null) {
                    if(challenge.ownBlockWasCured == false) {
                        challenge.ownBlockWasCured = true;
                        continue;
                    } else {
                        challenge.blocksCured++;
                        if(challenge.blocksCured == challenge.blocksToCure) {
                            challenge.fsm.SendEvent("blocks-cured");
                            challengesToRemove.Add(challenge);
                        }
                    }
                }
            }
            foreach(BlocksCuredChallenge challenge in challengesToRemove) {
                blocksCuredChallenges.Remove(challenge);
            }
            challengesToRemove.Clear();

            // A block carrying the GO marker starts the treatment coroutine by name, passing the
            // recipe's noCandle flag.
            if(blockToCure.configParts.Contains("GO")) {
                healthManager.StartCoroutine("StartTreatment", activeRecipe.noCandle);
            }

            int unlockGroupAmount = activeRecipe.blocks.FindAll(b => b != null && b.unlockGroup == currentUnlockGroup).Count;
            int curedBlocksAmount = activeRecipe.blocks.FindAll(b => b != null && b.unlockGroup == currentUnlockGroup).FindAll(b => b.isCured == true).Count;

            // Before the final spawn group is reached, a complete unlock group only releases the
            // routine. Once it is reached, completing the final unlock group also ends the recipe.
            if(currentSpawnGroup == activeRecipe.highestSpawnGroup) {
                if(curedBlocksAmount == unlockGroupAmount) {
                    unlockGroupCured = true;
                    if(currentUnlockGroup == activeRecipe.highestUnlockGroup) {
                        foreach(AttachmentArea attachmentArea in persistentAttachmentAreas) {
                            attachmentArea.areaIsEnabled = false;
                        }
                        // The finished recipe leaves recipeList only in normal play, so
                        // PrepareRecipe takes the next one from index 0.
                        if(testMachineEnabled == false && patientManager.epilogueIsActive == false) {
                            recipeList.Remove(activeRecipe);
                        }

                        // The routine waits while the window manager reports that an end
                        // transition is running for the finished act and position.
                        patientManager.waitingForEndTransition = WindowManager.instance.TryEndTransition(patientManager.currentAct, patientManager.currentPosition);

                        while(patientManager.waitingForEndTransition) {
                            yield return new WaitForEndOfFrame();
                        }

                        // The position is advanced only after the transition, so TryEndTransition
                        // sees the position that was just finished.
                        patientManager.currentPosition++;
                        patientManager.NextPatient();
                    }
                }
            } else {
                if(curedBlocksAmount == unlockGroupAmount) {
                    unlockGroupCured = true;
                }
            }
            blocksBeingCured.Remove(blockToCure);
        }
    }
    #endregion

    #region DESPAWN_SYMPTOMS
    /// <summary>
    /// Despawns spawned symptoms and attachment-area occupants and resets hidden-symptom tracking.
    /// With despawnAll false, symptoms already recorded as persistent objects are skipped. Symptoms
    /// present from the start are recorded, and any not in the attached FSM state are dropped from
    /// the record again. During the epilogue, no despawn events or clouds are sent.
    /// </summary>
    public void DespawnSymptoms(bool despawnAll) {
        foreach(GameObject symptom in spawnedSymptoms) {
            if(symptom != null) {
                PlayMakerFSM fsm = PlayMakerFSM.FindFsmOnGameObject(symptom, "object-manager");
                StatusManager sM = symptom.GetComponent<StatusManager>();
                if(savegameSystem.persistentObjects.Find(p => p.go == symptom) == null || despawnAll == true) {
                    if(sM.existingFromStart == true) {
                        savegameSystem.AddPersistentObject(symptom);
                    }
                    if(fsm != null && fsm.ActiveStateName != "attached" && despawnAll == false) {
                        savegameSystem.RemovePersistentObject(symptom);
                    }

                    if(patientManager.epilogueIsActive == false) {
                        if(fsm != null) {
                            fsm.SendEvent("despawn");
                        }

                        if(sM != null && sM.isEdible == true) {
                            if(sM.despawnCloudAnchor == null) {
                                // The cloud appears at the symptom's anchor when it has one, and
                                // at the symptom itself otherwise.
                                Instantiate(despawnCloud, symptom.transform.position, Quaternion.identity);
                            } else {
                                Instantiate(despawnCloud, sM.despawnCloudAnchor.transform.position, Quaternion.identity);
                            }
                        }
                    }
                }
            }
        }
        // Destroyed symptoms are pruned only after the loop, since the list cannot change while
        // foreach walks it.
        spawnedSymptoms.RemoveAll(s => s == null);
        symptomManager.hiddenSymptomAmount = 0;
        symptomManager.hiddenSymptomsStatus = string.Empty;
        foreach(AttachmentArea attachmentArea in persistentAttachmentAreas) {
            foreach(GameObject occupation in attachmentArea.occupiedBy) {
                if(occupation != null) {
                    PlayMakerFSM fsm = PlayMakerFSM.FindFsmOnGameObject(occupation, "object-manager");
                    if(fsm != null) {
                        fsm.SendEvent("despawn");
                    }
                }
            }
            attachmentArea.occupiedBy.Clear();
        }
    }

    /// <summary>
    /// Locks every block object and every non-persistent spawned symptom through its object-manager
    /// FSM. It then deactivates the kordel and clears the kordel and hidden-symptom state.
    /// </summary>
    public void PatientDeath() {
        foreach(Block block in activeRecipe.blocks) {
            foreach(GameObject blockObject in block.blockObjects) {
                if(blockObject != null) {
                    PlayMakerFSM fsm = PlayMakerFSM.FindFsmOnGameObject(blockObject, "object-manager");
                    fsm.SendEvent("lock");
                }
            }
        }
        foreach(GameObject symptom in spawnedSymptoms) {
            if(symptom != null) {
                StatusManager sm = symptom.GetComponent<StatusManager>();
                if(sm.isPersistent == false) {
                    PlayMakerFSM fsm = PlayMakerFSM.FindFsmOnGameObject(symptom, "object-manager");
                    fsm.SendEvent("lock");
                }
            }
        }

        kordelFSM.SendEvent("deactivate");
        symptomManager.kordelState = string.Empty;
        symptomManager.hiddenSymptomsStatus = string.Empty;
        symptomManager.hiddenSymptomAmount = 0;
    }
    #endregion

    #region DATA_CLASSES
    /// <summary>
    /// One step of a recipe. Its isSpawned, isUnlocked and isCured flags are set in that order by
    /// ExecuteBlock, UnlockBlock and CureBlock, or all at once when its required conditions do not
    /// match.
    /// </summary>
    [Serializable]
    public class Block {
        public bool isSpawned;
        public bool isUnlocked;
        public bool isCured;
        /// <summary>
        /// Spawn group this block appears in; groups are spawned in increasing order starting at 0.
        /// </summary>
        public int spawnGroup;
        /// <summary>
        /// Unlock group this block belongs to; groups are unlocked in increasing order starting at
        /// 1.
        /// </summary>
        public int unlockGroup;
        [HideInInspector]
        public int minAmount;
        [HideInInspector]
        public int maxAmount;
        [HideInInspector]
        public int percentage;
        [HideInInspector]
        public int actualSpawnAmount;
        [HideInInspector]
        public string symName;
        [HideInInspector]
        public string visibility;
        [HideInInspector]
        public bool flipX;
        [HideInInspector]
        public bool flipY;
        [HideInInspector]
        public List<string> dialogueParts;
        [HideInInspector]
        public string dialogueOwner;
        [HideInInspector]
        public float dialogueStartDelay;
        [HideInInspector]
        public GameObject attachmentSlot;
        [HideInInspector]
        public int overrideSortingOrder;
        /// <summary>
        /// Used both as the prefix of database step keys and, without steps, as the method name
        /// dispatched by ExecuteBlockMethod.
        /// </summary>
        public string chosenMethod = string.Empty;
        /// <summary>
        /// An empty value means unlocking the block does not switch the tool.
        /// </summary>
        public string toolNeeded = string.Empty;
        /// <summary>
        /// Objects spawned for this block. SymptomCured removes entries, and an empty list lets the
        /// block be cured.
        /// </summary>
        public List<GameObject> blockObjects = new List<GameObject>();
        [HideInInspector]
        public Dictionary<int, int> symSpawnAmountPerStep = new Dictionary<int, int>();
        /// <summary>
        /// Method parameters are read from index 1 onward. The whole list is also searched for the
        /// GO and entry markers.
        /// </summary>
        [HideInInspector]
        public List<string> configParts = new List<string>();
        [HideInInspector]
        public string dialogueAnimationInfo = "default";
        /// <summary>
        /// Same rotation format as the 0/0 passed for special symptoms.
        /// </summary>
        [HideInInspector]
        public string symbioticRotation = "0/0";
        [HideInInspector]
        public Vector2 symbioticOffset = new Vector2(0f, 0f);
        [HideInInspector]
        public string listID = string.Empty;
        /// <summary>
        /// Triggers that must each match the savegame's value, or the block is skipped.
        /// </summary>
        [HideInInspector]
        public List<SavegameSystem.PersistentTrigger> requiredDeltaConditions = new List<SavegameSystem.PersistentTrigger>();
        [HideInInspector]
        public List<FsmVar> fsmVarList = new List<FsmVar>();
        /// <summary>
        /// How many blocks back the symbiotic target sits; the default of 1 means the preceding
        /// block.
        /// </summary>
        [HideInInspector]
        public int symBlockTargetIndex = 1;
    }

    [Serializable]
    public class Recipe {
        [HideInInspector]
        public int highestUnlockGroup;
        [HideInInspector]
        public int highestSpawnGroup;
        public string recipeID;
        public bool noCandle;
        public List<Block> blocks = new List<Block>();
    }

    [Serializable]
    public class ActRecipeList {
        public int act;
        public List<string> recipeList = new List<string>();
        public List<RecipeShuffleRange> shuffleRanges = new List<RecipeShuffleRange>();
    }

    [Serializable]
    public class RecipeShuffleRange {
        [Inspect]
        [RangeValue(1f, 25f)]
        public AdvancedInspector.RangeInt shuffleRange;
        public bool isEnabled = true;
    }

    /// <summary>
    /// Counts blocks cured after the one that started it. ownBlockWasCured makes the first cure
    /// after registration not count.
    /// </summary>
    public class BlocksCuredChallenge {
        public int blocksCured;
        public int blocksToCure;
        public PlayMakerFSM fsm;
        public bool ownBlockWasCured;
    }
    #endregion
}
