/*
 * Drives each patient's life cycle and the scripted game flow around it. NextPatientRoutine waits
 * for dialogue, burnables, the mixer, the oven, any act change, any death reset and the bell, then
 * has BlockManager prepare a recipe. SetPatient then rebuilds the Spine patient from a database
 * row keyed "p{act}_{pos}", and PatientEntry, PatientEntered, PatientExit, PatientExited and
 * PatientDeath move patientStatus along and raise OnPatientStateChange. A debug patient editor on
 * the same skeleton shuffles attachments, tints and decals and copies a row to the clipboard in
 * the column layout SetPatient reads. Act restyling, soul shader effects, ambient audio, special
 * events, credits and the epilogue loop share the act, position, nudity and skeleton fields.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using GameDataEditor;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using Spine;
using Spine.Unity;
using TMPro;
using Random = UnityEngine.Random;

/// <summary>
/// Scene singleton reached by other scripts through PatientManager.instance, which is set in Awake.
/// The skel field must be re-read whenever skeletonDataAsset is swapped, because every slot and
/// attachment call goes through it.
/// </summary>
public class PatientManager : MonoBehaviour
{
    /// <summary>
    /// Gates the function-key debug shortcuts in Update and the delayed debug setup started from
    /// Start.
    /// </summary>
    [Header("DEBUGS")]
    public bool debugsEnabled;

    /// <summary>
    /// These two flags and debugMusicMuted are static, so their values outlive this component and
    /// are reapplied by DelayedDebugSetter.
    /// </summary>
    private static bool debugDialoguesVisible = true;
    private static bool debugPatientSheetOn = true;

    [Header("Modifiable values")]
    public int currentAct;
    /// <summary>
    /// Position of the current patient within the act. ChangeAct resets it to 0, and
    /// RestartGameRoutine moves it forward by one when a special event has asked to skip a dead
    /// patient.
    /// </summary>
    public int currentPosition;
    [Header("Patient info")]
    public string patientStatus = "init";
    /// <summary>
    /// Race key that picks the skeleton asset, decal list, hair range and editor slot rules.
    /// EditorRaceChanged uses five keys here, in dropdown order.
    /// </summary>
    public string currentRace = "honest";
    public string currentGender = string.Empty;
    public string currentFirstName = string.Empty;
    public string currentLastName = string.Empty;
    public string currentOccupation = string.Empty;
    /// <summary>
    /// Width key ("slim", "normal" or "fat") that is appended to "setup-width-body-" to form the
    /// setup animation name.
    /// </summary>
    public string currentBodyWidth = "normal";
    /// <summary>
    /// Maps each symptom object to the animation track AreaBasedPatientAnimation gave it, so the
    /// stop call replays on that same track.
    /// </summary>
    private readonly Dictionary<GameObject, int> areaBasedAnimationList = new Dictionary<GameObject, int>();
    /// <summary>
    /// Set when the bell is made active in NextPatientRoutine and cleared by BellRung. The routine
    /// spins on it before loading the next patient.
    /// </summary>
    private bool waitingForBell;
    /// <summary>
    /// True while ChangeAct runs. NextPatientRoutine waits on it, and it also blocks the almanac
    /// from opening at the start of that routine.
    /// </summary>
    [HideInInspector] public bool isChangingAct;
    /// <summary>
    /// Flipped only inside ToggleNudity. Callers that need the current state re-applied write
    /// isNude = !isNude first, so the toggle lands back on the same value while resetting slot
    /// alphas and decals.
    /// </summary>
    [HideInInspector] public bool isNude;
    [HideInInspector] public List<string> setupWidthModes = new List<string>();
    /// <summary>
    /// Slot name to attachment name, saved before a slot is emptied so RevealBodyPart can restore
    /// it. Dictionary.Add throws on a duplicate key, so a slot must be revealed before it can be
    /// hidden again. The dictionary is cleared between patients.
    /// </summary>
    private Dictionary<string, string> hiddenBodyParts = new Dictionary<string, string>();
    [HideInInspector] public Renderer patientRenderer;

    //Objects
    [HideInInspector] public GameObject ashMask;
    [HideInInspector] public GameObject mainCameraGo;
    [HideInInspector] public SkeletonAnimation burnSheetSkel;
    [HideInInspector] public SkeletonAnimation ovenSkel;
    [HideInInspector] public SkeletonAnimation ovenLeverSkel;
    [HideInInspector] public SkeletonAnimation tableSkel;
    [HideInInspector] public SkeletonAnimation windowSkel;
    [HideInInspector] public SkeletonAnimation windowFrameSkel;
    [HideInInspector] public SkeletonAnimation mixerSkel;
    [HideInInspector] public SkeletonAnimation patientSheetSkel;
    [HideInInspector] public SkeletonAnimation kordelSkel;
    [HideInInspector] public SkeletonAnimation curtainSkel;
    [HideInInspector] public SkeletonAnimation ledgerSkel;
    [HideInInspector] public SkeletonAnimation steinSkel;
    [HideInInspector] public SkeletonAnimation soulSkel;
    [HideInInspector] public SkeletonAnimation drapeSkel;
    private SkeletonAnimation skeletonAnimation;
    private Skeleton skel;
    [HideInInspector] public GameObject transit;
    /// <summary>
    /// Number of area-based symptom animations currently running. It is added to the caller's base
    /// track so that concurrent symptoms each play on their own track.
    /// </summary>
    private int areaBasedAnimationCount;
    [HideInInspector] public TextMeshProUGUI patientSheetText;
    [HideInInspector] public SpriteRenderer backgroundSpriteRenderer;
    [HideInInspector] public SpriteRenderer candleSpriteRenderer;
    [HideInInspector] public PlayMakerFSM bellManager;
    [HideInInspector] public Renderer patientSheetRenderer, ovenLeverRenderer, windowFrameRenderer, ledgerRenderer, curtainRenderer, curtainKordelRenderer, mixerRenderer;
    private PatientSheetControl patientSheetControl;
    private DatabaseInit databaseInit;
    private BlockManager blockManager;
    private HealthManager healthManager;
    private PatientAnimation patientAnimation;
    private WindowManager windowManager;
    private Collider2D mouthHitboxCollider;
    private IKManager ikManager;
    private SpriteFader pinkOverlay;
    private PuppetManager puppetManager;
    private AlmanachManager almanachManager;
    private OvenManager ovenManager;
    private SavegameSystem savegameSystem;
    /// <summary>
    /// Count of burnable objects still present. NextPatientRoutine keeps the burn sheet down and
    /// waits until this reaches zero, and PatientDeath and the abort-treatment event force it to
    /// zero.
    /// </summary>
    [HideInInspector] public int burnableCounter;
    /// <summary>
    /// Public flag that is not read or written in this class.
    /// </summary>
    [HideInInspector] public bool waitingForEndTransition;
    /// <summary>
    /// Guard set for the whole of NextPatientRoutine, so NextPatient refuses to start a second run.
    /// </summary>
    [HideInInspector] public bool isNextPatientRoutine;
    private bool skipBell;

    /// <summary>
    /// Maps a race key to its Spine skeleton asset. Both SetPatient and EditorRaceChanged look it
    /// up with Find on currentRace.
    /// </summary>
    [HideInInspector] public List<PatientSkeleton> patientSkeletons = new List<PatientSkeleton>();
    [HideInInspector] public List<AllowedAttachmentsList> allowedAttachmentsLists = new List<AllowedAttachmentsList>();
    [HideInInspector] public List<string> patientSlots = new List<string>();
    [HideInInspector] public List<SymptomAttachmentSlot> allAttachmentSlots = new List<SymptomAttachmentSlot>();
    /// <summary>
    /// One style per act, indexed act - 1. Index 4 and index 5 also serve as the start and end of
    /// the act-5 boss transition, and index 5 supplies the candle colour for act 5 positions 21 to
    /// 25.
    /// </summary>
    public List<CompartmentStyle> compartmentStyles = new List<CompartmentStyle>();
    /// <summary>
    /// Only the first four entries receive shader settings in ChangeCompartmentStyle. Every entry
    /// except index 0 is moved between the "patients-back" and "patients-front" sorting layers as
    /// patients enter and leave.
    /// </summary>
    [HideInInspector] public List<Renderer> ovenRenderers = new List<Renderer>();
    [HideInInspector] public List<Renderer> steinRenderers = new List<Renderer>();
    [HideInInspector] public Color poisonPatientColor;
    [HideInInspector] public Color poisonCandleColor;
    [HideInInspector] public Renderer soulRenderer;
    /// <summary>
    /// Held true by RestartGameRoutine during the death fade. NextPatientRoutine waits on it before
    /// picking the next patient.
    /// </summary>
    private bool waitingForDeathReset;
    /// <summary>
    /// Set by PatientDeath and cleared at the very end of NextPatientRoutine. Until then it tells
    /// PrepareRecipe, the death counter, the act-5 background trigger, the dialogue pitch roll and
    /// the act-5 outro music that the last patient died.
    /// </summary>
    private bool patientWasDead;

    /// <summary>
    /// Receives the state names "nextpatient", "entering", "entered", "undressed" and "dressed".
    /// Every raise site checks for null first, so having no subscribers is fine.
    /// </summary>
    public delegate void OnPatientStateChangeEvent(string patientState);
    public event OnPatientStateChangeEvent OnPatientStateChange;

    [HideInInspector] public static PatientManager instance = null;

    public GameObject cheatAct;
    public GameObject cheatPos;
    private bool slowMoActive;

    /// <summary>
    /// Set to "game" by StartRoutine and by the end of the credits, and to "ending" by the boss
    /// ending and EndSequence.
    /// </summary>
    [HideInInspector] public string gameState = "init";
    public string intendedPlatform;

    /// <summary>
    /// Patient IDs from DatabaseInit. Each ID shares its index with the matching entry in
    /// allPatientAttributesValues, so SetPatient can use IndexOf on this list to read the other.
    /// </summary>
    [HideInInspector] public List<string> allPatientAttributes = new List<string>();
    [HideInInspector] public List<GDEpatientAttributesData> allPatientAttributesValues = new List<GDEpatientAttributesData>();
    /// <summary>
    /// allPatientSheetInfoValues is read only at index 0, which holds the name and occupation pools
    /// the editor draws from.
    /// </summary>
    [HideInInspector] public List<string> allPatientSheetInfo = new List<string>();
    [HideInInspector] public List<GDEpatientSheetInfoData> allPatientSheetInfoValues = new List<GDEpatientSheetInfoData>();

    //Debugs
    private bool debugMainMenuVisible = true;
    /// <summary>
    /// Objects hidden or shown by F7. A null entry is skipped, and an object may have a world
    /// Renderer, a CanvasRenderer or both.
    /// </summary>
    public List<GameObject> debugDialogueObjects = new List<GameObject>();
    public List<GameObject> debugPatientSheetObjects = new List<GameObject>();
    public List<GameObject> debugMainMenuObjects = new List<GameObject>();
    private bool wtRendOff = false;
    private static bool debugMusicMuted = false;

    //Debug Editor
    [HideInInspector] public GameObject patientEditorMainGO;
    [HideInInspector] public List<GameObject> editorSlotsClothed;
    [HideInInspector] public List<GameObject> editorSlotsNude;
    [HideInInspector] public GameObject editorSlotMouth;
    [HideInInspector] public GameObject editorSlotNose;
    [HideInInspector] public GameObject editorSlotBrows;
    [HideInInspector] public GameObject editorSlotBeak;
    [HideInInspector] public bool patientEditorEnabled;
    /// <summary>
    /// Editor slot groups. Each group lists Spine slot names whose first entry provides the
    /// attachment choices, and it holds its side toggles, counter text, tint picker and per-race
    /// shuffle exclusions.
    /// </summary>
    public List<SlotInfo> slotInfoList;
    /// <summary>
    /// Tint palette indexed by the editor colour pickers. ResyncEntireEditor maps a slot colour
    /// back to its index by exact equality.
    /// </summary>
    [HideInInspector] public List<Color> slotTintList;
    [HideInInspector] public TMP_Dropdown editorAnimationDropdown;
    private bool patientEditorIsVisible = true;
    [HideInInspector] public GameObject editorVisibleObjects;
    [HideInInspector] public Image genderButtonMale, genderButtonFemale, toggleNudeButton, widthButtonTorso1, widthButtonTorso2, widthButtonTorso3, widthButtonHead1, widthButtonHead2, widthButtonHead3;
    [HideInInspector] public Color activeToggleButtonColor;
    [HideInInspector] public Slider hueSlider;
    /// <summary>
    /// Patient hue last applied. It is loaded from the patient row, changed by the editor slider
    /// and Switcheritis, and written out by CollectPatientInformation.
    /// </summary>
    private float currentPatientHue;
    [HideInInspector] public TMP_InputField firstnameInput, lastnameInput, occupationInput;
    private bool decalMenusEnabled = false;
    [HideInInspector] public Image decalMenuToggle;
    [HideInInspector] public GameObject decalMenus, nonDecalMenus;
    [HideInInspector] public TMP_Dropdown loadPatientDropdown, editorRaceDropdown;

    private bool firstPatientLoaded;
    [HideInInspector] public int patientDeathCounter;

    /// <summary>
    /// Property block holding the patient hue. SetSteinPoisonEffect adds an overlay colour to this
    /// same block, so the block must exist, via SetPatient or a hue change, before poison is
    /// toggled.
    /// </summary>
    private MaterialPropertyBlock patientMBlock;
    /// <summary>
    /// Property block shared by the soul pain and flicker coroutines. LateUpdate applies it to
    /// soulRenderer at most once per frame.
    /// </summary>
    private MaterialPropertyBlock soulMBlock;

    //Patient Editor Decals
    public List<AllowedDecals> allowedDecals = new List<AllowedDecals>();
    [HideInInspector] public List<TMP_Dropdown> decalSpriteDropdowns = new List<TMP_Dropdown>();
    [HideInInspector] public List<TMP_Dropdown> decalParentDropdowns = new List<TMP_Dropdown>();
    [HideInInspector] public List<TMP_Dropdown> decalColorpickers = new List<TMP_Dropdown>();
    [HideInInspector] public List<Slider> decalOffsetXSlider = new List<Slider>();
    [HideInInspector] public List<Slider> decalOffsetYSlider = new List<Slider>();
    [HideInInspector] public List<Slider> decalScaleXSlider = new List<Slider>();
    [HideInInspector] public List<Slider> decalScaleYSlider = new List<Slider>();
    [HideInInspector] public List<Slider> decalRotationSlider = new List<Slider>();
    [HideInInspector] public List<Slider> decalOpacitySlider = new List<Slider>();
    public List<HairDecalRange> hairDecalRanges = new List<HairDecalRange>();
    /// <summary>
    /// Decal sprites on the patient. The saved row carries ten decal columns and ReloadDecalMenus
    /// walks the first ten, so this list and the decal UI lists are expected to hold at least ten
    /// entries in the same order.
    /// </summary>
    [HideInInspector] public List<PatientDecal> patientDecals = new List<PatientDecal>();
    public List<PatientDecalParent> decalParents = new List<PatientDecalParent>();
    private bool isResyncingEntireEditor;
    /// <summary>
    /// One underscore-separated decal description per decal, copied from patient row columns 7 to
    /// 16 and parsed by LoadDecals.
    /// </summary>
    private List<string> decalInfos = new List<string>();
    /// <summary>
    /// Set by SetPatient when the patient row has no info. In that case the sheet drop and the
    /// curtain and IK handling on exit are skipped.
    /// </summary>
    [HideInInspector] public bool noPatient;
    public Collider2D a2BugCol;

    /// <summary>
    /// Act and position pairs for which no bell is rung and the almanac is not opened between
    /// patients.
    /// </summary>
    public List<SkipBell> skipBellList = new List<SkipBell>();

    /// <summary>
    /// Bones whose rotation following was switched off by PreventBoneRotation, remembered so
    /// ResetBoneRotations can switch it back on.
    /// </summary>
    private List<SkeletonUtilityBone> nonRotatingBones = new List<SkeletonUtilityBone>();

    private bool poisonEnabled;

    //Audio
    private bool isCustomAudioPlaying = true;
    /// <summary>
    /// Act and position pairs that get a custom ambient clip, looked up by SetAmbientAudio.
    /// </summary>
    public List<PatientCustomAudio> patientCustomAudio = new List<PatientCustomAudio>();
    /// <summary>
    /// Clip chosen by SetAmbientAudio for a custom ambient. It is only stored here; the playlist
    /// clip that is triggered is the matching "miniambient-act-" one.
    /// </summary>
    [HideInInspector] public string queuedPlaylistClip = string.Empty;

    /// <summary>
    /// Handles of the running soul coroutines, kept so that starting a new effect stops the old one
    /// first.
    /// </summary>
    private Coroutine soulFlickerRoutine;
    private Coroutine soulPainRoutine;
    /// <summary>
    /// Set whenever a soul coroutine changes soulMBlock, and consumed by LateUpdate.
    /// </summary>
    private bool updateSoulRenderer;

    public ParticlePlayground.PlaygroundParticlesC rainParticles;

    /// <summary>
    /// Per-patient counters for the pill-deadly and monochromitis events, reset to 0 by
    /// ResetEventVariables at the start of each NextPatientRoutine.
    /// </summary>
    private int pillDeadlyID = 0;
    private int monochromitisID = 0;
    /// <summary>
    /// Set by the stein-dead-patient-skip event and consumed once by RestartGameRoutine, which then
    /// moves currentPosition forward by one.
    /// </summary>
    private bool steinDeadPatientSkip;
    private bool crystalManActive;
    [HideInInspector] public List<GameObject> crystalManSkinObjects;
    [HideInInspector] public List<GameObject> crystalManSkelObjects;
    [HideInInspector] public SkeletonAnimation potionPanaceaSkel;
    [HideInInspector] public Transform panaceaBone, panaceaBone2;
    [HideInInspector] public SkeletonAnimation plagueSmoke;
    /// <summary>
    /// Tween that carries the stolen panacea to the cage. Its completion reparents the potion under
    /// cagePoint.
    /// </summary>
    private LTDescr lt;
    public Transform cagePoint, cageBezierPoint;
    public GameObject cageGO;

    public Transform ovenSnapPoint;
    private bool switcheritisActive;

    /// <summary>
    /// Epilogue orders. bunsWanted is drawn as 1 to 3 when a patient enters, and OneBunFed counts
    /// deliveries until the break is released.
    /// </summary>
    private int bunsFed, bunsWanted;
    public bool bunFeedingReady;
    public SpriteFader blackOverlay, creditsOverlay;
    [HideInInspector] public bool waitingForEndSequence;
    private bool bossDefeated;
    [HideInInspector] public bool creditsActive;
    public GameObject creditsMenu;
    public GameObject creditsEnd1;
    public GameObject creditsEnd2;
    public GameObject mainMenuDefault;
    public RectTransform thanksRect;
    public List<SpriteFader> creditsMenuSpriteFaders = new List<SpriteFader>();
    public List<SpriteFader> creditsEndSpriteFaders1 = new List<SpriteFader>();
    public List<SpriteFader> creditsEndSpriteFaders2 = new List<SpriteFader>();

    /// <summary>
    /// Set when NextPatientRoutine reaches act 5, position 27, and by the end credits. While true,
    /// the session savegame is not written after a bell.
    /// </summary>
    public bool epilogueIsActive;
    /// <summary>
    /// Turned on once by the epilogue-start event. Afterwards SetPatient draws random earlier
    /// patients from allowedEpiloguePositions.
    /// </summary>
    private bool epilogueLoopActive;
    private int epilogueLoopCount;
    private bool epilogueMenuSignIsOut;
    public SkeletonAnimation epilogueMenuSignSkel;
    /// <summary>
    /// Inspector lists of positions, one list per act. RefillEpiloguePositions copies them into
    /// allowedEpiloguePositions, which SetPatient consumes by removal.
    /// </summary>
    public List<AllowedEpiloguePositionList> allowedEpiloguePositionsOriginal = new List<AllowedEpiloguePositionList>();
    public List<AllowedEpiloguePositionList> allowedEpiloguePositions = new List<AllowedEpiloguePositionList>();



    /*_______________________________INITIALITZATION_______________________________*/

    private void Awake()
    {
        // Assigned in Awake so that other scripts can use the singleton in their Start.
        instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // These lookups need objects with exactly these names in the scene. A missing one throws
        // here and the rest of Start does not run.
        mouthHitboxCollider = GameObject.Find("mouth-hitbox").GetComponent<Collider2D>();
        pinkOverlay = GameObject.Find("pink-overlay").GetComponent<SpriteFader>();
        skeletonAnimation = GameObject.Find("patient").GetComponent<SkeletonAnimation>();
        skel = skeletonAnimation.skeleton;
        // The drape's "load-act" animation event is what calls LoadAct during an act change.
        drapeSkel.state.Event += DrapeAnimationEventListener;
        patientSheetControl = PatientSheetControl.instance;
        windowManager = WindowManager.instance;
        healthManager = HealthManager.instance;
        blockManager = BlockManager.instance;
        puppetManager = PuppetManager.instance;
        patientAnimation = PatientAnimation.instance;
        ikManager = IKManager.instance;
        ovenManager = OvenManager.instance;
        savegameSystem = SavegameSystem.instance;
        almanachManager = AlmanachManager.instance;
        databaseInit = GetComponent<DatabaseInit>();
        // These assignments share DatabaseInit's list objects rather than making copies, so
        // shuffles made here are visible through DatabaseInit too.
        allPatientAttributes = databaseInit.allPatientAttributes;
        allPatientAttributesValues = databaseInit.allPatientAttributesValues;
        allPatientSheetInfo = databaseInit.allPatientSheetInfo;
        allPatientSheetInfoValues = databaseInit.allPatientSheetInfoValues;
        soulMBlock = new MaterialPropertyBlock();

        // Needs skel from the lines above, because it reads attachments from the skeleton.
        GetSlotInfo();
        cageGO.SetActive(false);

        //Make sure FSMs are working after being disabled
        PlayMakerFSM[] FSMs = Resources.FindObjectsOfTypeAll<PlayMakerFSM>();
        foreach (PlayMakerFSM FSM in FSMs)
        {
            FSM.Preprocess();
        }

        curtainSkel.gameObject.SetActive(false);
        drapeSkel.gameObject.SetActive(false);

        if (debugsEnabled == true)
        {
            StartCoroutine(DelayedDebugSetter());
        }

    }

    /// <summary>
    /// Waits one second so the debug objects exist and have their initial state. It then shows the
    /// cheat objects and reapplies the static hide and mute flags, which survive a scene reload.
    /// </summary>
    private IEnumerator DelayedDebugSetter()
    {
        yield return new WaitForSeconds(1.0f);

        cheatAct.SetActive(true);
        cheatPos.SetActive(true);

        if (debugDialoguesVisible == false)
        {
            foreach (var item in debugDialogueObjects)
            {
                Renderer rend = null;
                CanvasRenderer cRend = null;

                if (item != null)
                {
                    rend = item.GetComponent<Renderer>();
                    cRend = item.GetComponent<CanvasRenderer>();
                }

                if (rend != null)
                    rend.enabled = false;
                if (cRend != null)
                    cRend.SetAlpha(0.0f);
            }
        }

        if (debugPatientSheetOn == false)
        {
            foreach (var item in debugPatientSheetObjects)
            {
                Renderer rend = null;
                CanvasRenderer cRend = null;

                if (item != null)
                {
                    rend = item.GetComponent<Renderer>();
                    cRend = item.GetComponent<CanvasRenderer>();
                }

                if (rend != null)
                    rend.enabled = false;
                if (cRend != null)
                    cRend.SetAlpha(0.0f);
            }
        }

        if(debugMusicMuted == true)
        {
            DarkTonic.MasterAudio.PersistentAudioSettings.MusicVolume = 0.0f;
        }
    }

    /// <summary>
    /// Deep-copies every original position list. SetPatient removes entries from
    /// allowedEpiloguePositions, and a shallow copy would empty the inspector lists too. The result
    /// is one list per original entry, in the same order, which keeps index i tied to act i + 1.
    /// </summary>
    private void RefillEpiloguePositions()
    {
        allowedEpiloguePositions.Clear();

        for (int i = 0; i < allowedEpiloguePositionsOriginal.Count; i++)
        {
            allowedEpiloguePositions.Add(new AllowedEpiloguePositionList());

            foreach (var item in allowedEpiloguePositionsOriginal[i].list)
            {
                allowedEpiloguePositions[i].list.Add(item);
            }
        }
    }

    /// <summary>
    /// Toggles between normal speed and 0.05, so one second of game time takes twenty real seconds.
    /// </summary>
    private void ToggleSlowMo()
    {
        slowMoActive = !slowMoActive;

        if (slowMoActive == true)
        {
            Time.timeScale = 0.05f;
        }
        else
        {
            Time.timeScale = 1.0f;
        }
    }

    /// <summary>
    /// Debug hotkeys, active only when debugsEnabled: F1 editor, F2 slow motion, F5 tool renderer,
    /// F7 dialogue objects, F8 sheet objects, F11 main-menu objects, M music mute.
    /// </summary>
    void Update()
    {
        if (debugsEnabled == true)
        {
            if (Input.GetKeyDown("f1"))
            {
                TogglePatientEditor();
            }
            if (Input.GetKeyDown("f2"))
            {
                ToggleSlowMo();
            }

            if(Input.GetKeyDown("f5"))
            {
                if(wtRendOff == false)
                {
                    wtRendOff = true;
                    WunderTool.instance.wundertoolSkel.gameObject.GetComponent<Renderer>().enabled = false;
                }
                else
                {
                    wtRendOff = false;
                    WunderTool.instance.wundertoolSkel.gameObject.GetComponent<Renderer>().enabled = true;
                }
            }


            if (Input.GetKeyDown("f7"))
            {
                if (debugDialoguesVisible == false)
                {
                    debugDialoguesVisible = true;

                    foreach (var item in debugDialogueObjects)
                    {
                        Renderer rend = null;
                        CanvasRenderer cRend = null;

                        if (item != null)
                        {
                            rend = item.GetComponent<Renderer>();
                            cRend = item.GetComponent<CanvasRenderer>();
                        }

                        if (rend != null)
                            rend.enabled = true;
                        if (cRend != null)
                            cRend.SetAlpha(1.0f);
                    }
                }
                else
                {
                    debugDialoguesVisible = false;

                    foreach (var item in debugDialogueObjects)
                    {
                        Renderer rend = null;
                        CanvasRenderer cRend = null;

                        if (item != null)
                        {
                            rend = item.GetComponent<Renderer>();
                            cRend = item.GetComponent<CanvasRenderer>();
                        }

                        if (rend != null)
                            rend.enabled = false;
                        if (cRend != null)
                            cRend.SetAlpha(0.0f);
                    }
                }
            }

            if (Input.GetKeyDown("f8"))
            {
                if (debugPatientSheetOn == false)
                {
                    debugPatientSheetOn = true;

                    foreach (var item in debugPatientSheetObjects)
                    {
                        Renderer rend = null;
                        CanvasRenderer cRend = null;

                        if (item != null)
                        {
                            rend = item.GetComponent<Renderer>();
                            cRend = item.GetComponent<CanvasRenderer>();
                        }

                        if (rend != null)
                            rend.enabled = true;
                        if (cRend != null)
                            cRend.SetAlpha(1.0f);
                    }
                }
                else
                {
                    debugPatientSheetOn = false;

                    foreach (var item in debugPatientSheetObjects)
                    {
                        Renderer rend = null;
                        CanvasRenderer cRend = null;

                        if (item != null)
                        {
                            rend = item.GetComponent<Renderer>();
                            cRend = item.GetComponent<CanvasRenderer>();
                        }

                        if (rend != null)
                            rend.enabled = false;
                        if (cRend != null)
                            cRend.SetAlpha(0.0f);
                    }
                }
            }

            // F11 only hides. Once debugMainMenuVisible is false there is no key that brings the
            // menu objects back.
            if (Input.GetKeyDown("f11"))
            {
                if (debugMainMenuVisible == true)
                {
                    debugMainMenuVisible = false;

                    foreach (var item in debugMainMenuObjects)
                    {
                        Renderer rend = null;
                        CanvasRenderer cRend = null;

                        if (item != null)
                        {
                            rend = item.GetComponent<Renderer>();
                            cRend = item.GetComponent<CanvasRenderer>();
                        }

                        if (rend != null)
                            rend.enabled = false;
                        if (cRend != null)
                        {
                            cRend.SetAlpha(0.0f);
                            // Clear also drops the canvas renderer's mesh, on top of setting alpha
                            // to zero.
                            cRend.Clear();
                        }
                    }
                }
            }

            if(Input.GetKeyDown("m"))
            {
                if (debugMusicMuted == false)
                {
                    debugMusicMuted = true;
                    DarkTonic.MasterAudio.PersistentAudioSettings.MusicVolume = 0.0f;
                }
                else
                {
                    debugMusicMuted = false;
                    // Unmuting reapplies the master volume through MenuSystem rather than
                    // restoring an older music value.
                    MenuSystem.instance.SetAudioVolume(MenuSystem.instance.getMasterVolume());
                }
            }


        }
    }

    /*_______________________________PATIENT GENERATION_______________________________*/

    private void TogglePatientEditor()
    {
        // Turning the editor on hides the ash mask, shows the editor UI and moves the patient to x
        // 28.3. It then randomizes every slot, the gender, the names, the decals and the hair,
        // closes the bell and disables the table's collider. Turning it off reverses the mask and
        // UI, resets the patient animation and returns the patient to x 10.8.
        patientEditorEnabled = !patientEditorEnabled;

        if (patientEditorEnabled == true)
        {
            ashMask.SetActive(false);
            patientEditorMainGO.SetActive(true);

            // Slot choices are refreshed before shuffling, because EditorShuffleSlot picks indexes
            // from sItem.attachments.
            GetSlotInfo();
            EditorShuffleAllSlots();
            // Reapplies the current nudity state, which resets all ten clothed and nude slot
            // alphas to match isNude.
            isNude = !isNude;
            ToggleNudity();
            SetCorrectEditorSlotGOs();
            EditorAnimationReset();

            skeletonAnimation.gameObject.transform.position = new Vector3(28.3f, -0.52f, 0);
            SetCorrectSkelAttachments();
            // Fair coin for gender. EditorGenderChange also rolls a matching first name, so
            // lastname and occupation are the only ones drawn separately afterwards.
            if (Random.Range(0f, 1f) > 0.5f)
            {
                EditorGenderChange("male");
            }
            else
            {
                EditorGenderChange("female");
            }

            EditorShufflePatientSheetInfo("lastname");
            EditorShufflePatientSheetInfo("occupation");

            RefreshHeadSetup();

            tableSkel.state.SetAnimation(1, "bell-closing", false);
            tableSkel.GetComponent<Collider2D>().enabled = false;

            ReloadDecalMenus(true);
            RefreshLoadPatientDropdown();
            LoadEditorAnimationDropdownOptions();
            // Clears leftover decal rotations before the hair decal is randomized.
            for (int i = 0; i < patientDecals.Count; i++)
            {
                patientDecals[i].decalTransform.localEulerAngles = Vector3.zero;
            }
            RandomizeHairDecal();
        }
        else
        {
            ashMask.SetActive(true);
            patientEditorMainGO.SetActive(false);
            patientAnimation.ResetPatientAnimation();
            skeletonAnimation.gameObject.transform.position = new Vector3(10.8f, -0.52f, 0);
        }
    }

    /// <summary>
    /// For every editor slot group, rebuilds the attachment choices from the default skin for the
    /// group's first slot, without "empty". It then finds the slot's current attachment in that
    /// list and writes "index+1/count". If the current attachment is "empty" or missing, IndexOf
    /// gives -1 and the counter reads "0/count".
    /// </summary>
    private void GetSlotInfo()
    {
        foreach (var sItem in slotInfoList)
        {
            int slotIndex = skel.Data.FindSlotIndex(sItem.slots[0]);
            sItem.attachments.Clear();
            skel.Data.DefaultSkin.FindAttachmentsForSlot(slotIndex, sItem.attachments);
            sItem.attachments.RemoveAll(p => p.Name == "empty");

            Spine.Attachment a = skel.FindSlot(sItem.slots[0]).Attachment;
            sItem.currentSlotIndex = sItem.attachments.IndexOf(a);
            sItem.slotInfoText.text = sItem.currentSlotIndex + 1 + "/" + sItem.attachments.Count;

        }
    }

    /// <summary>
    /// Shows either the clothed or the nude slot buttons, then applies race rules. Beak shows the
    /// beak button and hides nose, mouth and brows. Anchor hides nose and brows. Coal hides mouth
    /// and brows. Each hidden part is also emptied on the skeleton.
    /// </summary>
    private void SetCorrectEditorSlotGOs()
    {
        if (isNude == true)
        {
            foreach (var item in editorSlotsClothed)
            {
                item.SetActive(false);
            }
            foreach (var item in editorSlotsNude)
            {
                item.SetActive(true);
            }
        }
        else
        {
            foreach (var item in editorSlotsClothed)
            {
                item.SetActive(true);
            }
            foreach (var item in editorSlotsNude)
            {
                item.SetActive(false);
            }
        }

        if (currentRace == "beak")
        {
            editorSlotBeak.SetActive(true);
        }
        else
        {
            editorSlotBeak.SetActive(false);
        }

        if (currentRace == "beak" || currentRace == "anchor")
        {
            editorSlotNose.SetActive(false);
            EditorSlotEmpty("nose");
        }
        else
        {
            editorSlotNose.SetActive(true);
        }

        if (currentRace == "coal" || currentRace == "beak")
        {
            EditorSlotEmpty("mouth");
            editorSlotMouth.SetActive(false);
        }
        else
        {
            editorSlotMouth.SetActive(true);
        }

        if (currentRace == "anchor" || currentRace == "beak" || currentRace == "coal")
        {
            EditorSlotEmpty("brows");
            editorSlotBrows.SetActive(false);
        }
        else
        {
            editorSlotBrows.SetActive(true);
        }
    }

    /// <summary>
    /// Button argument is "slotID_direction", e.g. "eyes_next" or "eyes_prev". Because it splits on
    /// '_', a slot ID must not contain an underscore.
    /// </summary>
    public void EditorSlotButtonClicked(string slotInfo)
    {
        List<string> parts = slotInfo.Split('_').ToList();
        string slotID = parts[0];
        string buttonDir = parts[1];
        ChangeSlotAttachment(slotID, buttonDir);
    }

    /// <summary>
    /// Flips nudity, swaps the visible slot buttons and tints the nude toggle while the patient is
    /// nude.
    /// </summary>
    public void EditorToggleNude()
    {
        ToggleNudity();
        SetCorrectEditorSlotGOs();
        if (isNude == true)
        {
            toggleNudeButton.color = activeToggleButtonColor;
        }
        else
        {
            toggleNudeButton.color = Color.white;
        }
    }

    /// <summary>
    /// Returns early while ResyncEntireEditor is writing the dropdown value, so loading a patient
    /// does not rebuild the skeleton a second time.
    /// </summary>
    public void EditorRaceChanged(int value)
    {
        if (isResyncingEntireEditor == true)
        {
            return;
        }

        string newRace = string.Empty;

        // Dropdown index to race key. Index 0 maps to "honest" through index 4 mapping to "beak".
        switch (value)
        {
            case 0:
                newRace = "honest";
                break;
            case 1:
                newRace = "garden";
                break;
            case 2:
                newRace = "coal";
                break;
            case 3:
                newRace = "anchor";
                break;
            case 4:
                newRace = "beak";
                break;
        }

        currentRace = newRace;
        // Listeners are removed before Initialize rebuilds the skeleton and added after, and skel
        // is re-read because the old Skeleton object no longer drives the renderer.
        patientAnimation.DestroyAnimationListeners();
        skeletonAnimation.skeletonDataAsset = patientSkeletons.Find(p => p.race == currentRace).skeletonDataAsset;
        skeletonAnimation.Initialize(true);
        skel = skeletonAnimation.skeleton;
        patientAnimation.SetAnimationListeners();
        patientAnimation.SetAnimation(0, "idle-body-1", true, 0);

        GetSlotInfo();
        EditorShuffleAllSlots();
        SetCorrectSkelAttachments();
        RefreshHeadSetup();
        // Reapplies the current nudity to the new skeleton's alpha values, the same way ResetTints
        // does.
        isNude = !isNude;
        ToggleNudity();
        SetCorrectEditorSlotGOs();
        ResetPatientHue();
        ResetTints();

        EditorWidthTorsoChange("normal");
        EditorGenderChange(currentGender);

        // The race index also picks the room: race index 0 shows act 1, so "beak" (index 4)
        // previews the act 5 compartment and window.
        currentAct = value + 1;
        ChangeCompartmentStyle(currentAct);
        windowManager.InitWindow(currentAct, currentPosition);

        //Decals
        ResetAllDecals();
        ReloadDecalMenus(false);
        RefreshLoadPatientDropdown();
        LoadEditorAnimationDropdownOptions();
        RandomizeHairDecal();
    }

    /// <summary>
    /// Moves a slot group to the next or previous attachment with wrap-around and writes it only to
    /// enabled sides. Example: with 4 choices, "next" from index 3 goes to 0, and "prev" from 0
    /// goes to 3. Nothing happens when both sides are disabled.
    /// </summary>
    private void ChangeSlotAttachment(string slotID, string buttonDir)
    {
        SlotInfo sItem = slotInfoList.Find(s => s.slotID == slotID);
        if (sItem.leftEnabled == false && sItem.rightEnabled == false)
        {
            return;
        }

        int indexToGoTo = sItem.currentSlotIndex;
        if (buttonDir == "next")
        {
            indexToGoTo = indexToGoTo + 1;
            if (indexToGoTo > sItem.attachments.Count - 1)
                indexToGoTo = 0;
        }
        else if (buttonDir == "prev")
        {
            indexToGoTo = indexToGoTo - 1;
            if (indexToGoTo < 0)
                indexToGoTo = sItem.attachments.Count - 1;
        }

        
        // A slot whose name contains "left" or "right" is skipped when that side is off, so a
        // group can differ between left and right.
        foreach (var slot in sItem.slots)
        {
            if(slot.Contains("left") && sItem.leftEnabled == false)
            {
                continue;
            }
            else if(slot.Contains("right") && sItem.rightEnabled == false)
            {
                continue;
            }

            skel.SetAttachment(slot, sItem.attachments[indexToGoTo].Name);
        }
        sItem.currentSlotIndex = indexToGoTo;
        sItem.slotInfoText.text = (indexToGoTo + 1) + "/" + sItem.attachments.Count;

        // A head change replays the head setup animation and swaps the skeleton-layer head to the
        // numbered variant. An eye change only replays the head setup animation.
        if (slotID == "head")
        {
            RefreshHeadSetup();
            SetCorrectSkelAttachments();
        }
        else if (slotID == "eyes")
        {
            RefreshHeadSetup();
        }

        // Arm groups list the lower-arm slots. The matching upper slot gets the same attachment
        // name with "lower" replaced by "upper".
        if (slotID.Contains("arms"))
        {
            foreach (var slot in sItem.slots)
            {
                if (slot.Contains("left") && sItem.leftEnabled == false)
                {
                    continue;
                }
                else if (slot.Contains("right") && sItem.rightEnabled == false)
                {
                    continue;
                }

                string changedSlot = slot.Replace("lower", "upper");
                skel.SetAttachment(changedSlot, sItem.attachments[indexToGoTo].Name.Replace("lower", "upper"));
            }
        }

    }

    /// <summary>
    /// Applies the palette colour at the group's picker index to every enabled slot, and for arm
    /// groups to the matching upper slots as well.
    /// </summary>
    public void EditorColorPicker(string slotID)
    {
        int colorToGoTo;
        SlotInfo sItem = slotInfoList.Find(s => s.slotID == slotID);
        colorToGoTo = sItem.colorPicker.value;

        foreach (var slot in sItem.slots)
        {
            if (slot.Contains("left") && sItem.leftEnabled == false)
            {
                continue;
            }
            else if (slot.Contains("right") && sItem.rightEnabled == false)
            {
                continue;
            }

            skel.FindSlot(slot).SetColor(slotTintList[colorToGoTo]);
        }

        if (slotID.Contains("arms"))
        {
            foreach (var slot in sItem.slots)
            {
                if (slot.Contains("left") && sItem.leftEnabled == false)
                {
                    continue;
                }
                else if (slot.Contains("right") && sItem.rightEnabled == false)
                {
                    continue;
                }

                string changedSlot = slot.Replace("lower", "upper");
                skel.FindSlot(changedSlot).SetColor(slotTintList[colorToGoTo]);
            }
        }
    }

    /// <summary>
    /// decal is the one-based decal number as text, so "1" addresses patientDecals[0].
    /// </summary>
    public void EditorDecalColorPicker(string decal)
    {
        int indexToGoTo;
        int decalIndex = int.Parse(decal) - 1;
        indexToGoTo = decalColorpickers[decalIndex].value;
        patientDecals[decalIndex].spriteRenderer.color = slotTintList[indexToGoTo];
    }

    /// <summary>
    /// Sets every picker to index 0 and every slot, including derived upper arm slots, to white.
    /// The closing double toggle then restores the clothed and nude alphas that
    /// SetColor(Color.white) set to 1.
    /// </summary>
    public void ResetTints()
    {
        foreach (var item in slotInfoList)
        {
            item.colorPicker.value = 0;

            foreach (var slot in item.slots)
            {
                skel.FindSlot(slot).SetColor(Color.white);
            }

            if (item.slotID.Contains("arms"))
            {
                foreach (var slot in item.slots)
                {
                    string changedSlot = slot.Replace("lower", "upper");
                    skel.FindSlot(changedSlot).SetColor(Color.white);
                }
            }
        }

        isNude = !isNude;
        ToggleNudity();
    }

    /// <summary>
    /// Track 53 holds the head's setup animation, named "setup-" plus the head attachment name. An
    /// empty head gets none.
    /// </summary>
    private void RefreshHeadSetup()
    {
        if (skel.FindSlot("head").Attachment.Name != "empty")
        {
            patientAnimation.SetAnimation(53, "setup-" + skel.FindSlot("head").Attachment.Name, false, 0);
        }
    }

    /// <summary>
    /// Matches the skeleton layer to race and head. The first run of digits in the head attachment
    /// name picks the skull, so a head named "head-3" on race "coal" gives "skel-head-coal-3".
    /// Arms, hands and torso use race only.
    /// </summary>
    private void SetCorrectSkelAttachments()
    {
        string numberString = Regex.Match(skel.FindSlot("head").Attachment.Name, @"\d+").Value;
        skel.SetAttachment("skel-head", "skel-head-" + currentRace + "-" + numberString);
        skel.SetAttachment("skel-arm-upper-left", "skel-arm-upper-" + currentRace);
        skel.SetAttachment("skel-arm-upper-right", "skel-arm-upper-" + currentRace);
        skel.SetAttachment("skel-arm-lower-left", "skel-arm-lower-" + currentRace);
        skel.SetAttachment("skel-arm-lower-right", "skel-arm-lower-" + currentRace);
        skel.SetAttachment("skel-hand-left", "skel-hand-" + currentRace);
        skel.SetAttachment("skel-hand-right", "skel-hand-" + currentRace);
        skel.SetAttachment("skel-torso", "skel-torso-" + currentRace);
    }

    /// <summary>
    /// Flips whether the group's left-side slots take edits. The UI toggle itself is not updated
    /// here.
    /// </summary>
    public void EditorToggleLeft(string slotID)
    {
        bool state = slotInfoList.Find(s => s.slotID == slotID).leftEnabled;
        state = !state;
        slotInfoList.Find(s => s.slotID == slotID).leftEnabled = state;
    }

    public void EditorToggleRight(string slotID)
    {
        bool state = slotInfoList.Find(s => s.slotID == slotID).rightEnabled;
        state = !state;
        slotInfoList.Find(s => s.slotID == slotID).rightEnabled = state;
    }

    /// <summary>
    /// Shuffles every slot group, then draws a random body width from setupWidthModes. The hue is
    /// drawn from one of two bands, 0 to 0.15 or 0.85 to 1.0, picked with equal chance. Sheet text
    /// and the hair decal are rolled as well.
    /// </summary>
    public void EditorShuffleAllSlots()
    {
        foreach (var item in slotInfoList)
        {
            EditorShuffleSlot(item);
        }

        setupWidthModes.Shuffle();
        setupWidthModes.Shuffle();
        EditorWidthTorsoChange(setupWidthModes[0]);

        List<float> hueChoices = new List<float>();
        hueChoices.Add(Random.Range(0f, 0.15f));
        hueChoices.Add(Random.Range(0.85f, 1.0f));
        hueChoices.Shuffle();
        hueSlider.value = hueChoices[0];

        EditorShufflePatientSheetInfo("all");
        RandomizeHairDecal();
    }

    public void EditorShuffleSlotByString(string slotID)
    {
        EditorShuffleSlot(slotInfoList.Find(s => s.slotID == slotID));
    }

    /// <summary>
    /// Picks a new attachment for one group, different from the current one whenever possible, and
    /// applies it to all of its slots. The "nude-torso" group is skipped, because
    /// EditorGenderChange sets the torso from race and gender.
    /// </summary>
    public void EditorShuffleSlot(SlotInfo slotInfo)
    {
        //First we ensure turning on sides of the current slot
        if (slotInfo.slotID == "nude-torso")
        {
            return; //Dummy
        }
        else
        {
            // Both sides are forced on, both as data and in the UI toggles, so the shuffled
            // attachment reaches every slot in the group.
            if (slotInfo.leftEnabled == false)
            {
                slotInfo.leftToggle.isOn = true;
                slotInfo.leftEnabled = true;
            }
            if (slotInfo.rightEnabled == false)
            {
                slotInfo.rightToggle.isOn = true;
                slotInfo.rightEnabled = true;
            }
        }

        if (slotInfo.attachments.Count == 0)
        {
            return;
        }

        int originalChoice = slotInfo.currentSlotIndex;
        int actualChoice = originalChoice;

        ShuffleException shuffleException = slotInfo.shuffleExceptions.Find(s => s.race == currentRace);
        // The current index is added to the race's exclusions only for the draw and removed
        // afterwards. Example: 5 choices, exclusions {0, 1}, current 3 gives candidates {2, 4}. If
        // no candidate is left, the current index stays.
        if (shuffleException != null && slotInfo.attachments.Count > 1)
        {
            shuffleException.exceptions.Add(originalChoice);

            List<int> possibleChoices = new List<int>();
            for (int i = 0; i < slotInfo.attachments.Count; i++)
            {
                if (shuffleException.exceptions.Contains(i) == false)
                {
                    possibleChoices.Add(i);
                }
            }

            if (possibleChoices.Count > 0)
            {
                possibleChoices.Shuffle();
                actualChoice = possibleChoices[0];
            }
            else
            {
                actualChoice = originalChoice;
            }
            shuffleException.exceptions.Remove(originalChoice);
        }
        else //No exception found, examine for same result and reassign
        {
            // Without exclusions, the index is redrawn until it differs from the current one. The
            // Count > 1 check keeps this loop from running forever on a single choice.
            if (actualChoice == originalChoice && slotInfo.attachments.Count > 1)
            {
                while (actualChoice == originalChoice)
                {
                    actualChoice = Random.Range(0, slotInfo.attachments.Count);
                }
            }
        }

        foreach (var slot in slotInfo.slots)
        {
            skel.SetAttachment(slot, slotInfo.attachments[actualChoice].Name);
        }
        if (slotInfo.slotID.Contains("arms"))
        {
            foreach (var slot in slotInfo.slots)
            {
                string changedSlot = slot.Replace("lower", "upper");
                skel.SetAttachment(changedSlot, slotInfo.attachments[actualChoice].Name.Replace("lower", "upper"));
            }
        }

        if (slotInfo.slotID == "head")
        {
            RefreshHeadSetup();
            SetCorrectSkelAttachments();
        }

        //Changes the text of a slot's UI
        slotInfo.currentSlotIndex = actualChoice;
        slotInfo.slotInfoText.text = (slotInfo.currentSlotIndex + 1) + "/" + slotInfo.attachments.Count;
    }

    /// <summary>
    /// Sets every enabled slot in the group, and the derived upper arm slots, to "empty". The index
    /// becomes -1 so the counter reads "0/count" and the next "next" press lands on index 0.
    /// </summary>
    public void EditorSlotEmpty(string slotID)
    {
        SlotInfo sItem = slotInfoList.Find(s => s.slotID == slotID);
        if (sItem.leftEnabled == false && sItem.rightEnabled == false)
        {
            return;
        }

        foreach (var slot in sItem.slots)
        {
            if (slot.Contains("left") && sItem.leftEnabled == false)
            {
                continue;
            }
            else if (slot.Contains("right") && sItem.rightEnabled == false)
            {
                continue;
            }
            skel.SetAttachment(slot, "empty");
        }

        if (slotID.Contains("arms"))
        {
            foreach (var slot in sItem.slots)
            {
                if (slot.Contains("left") && sItem.leftEnabled == false)
                {
                    continue;
                }
                else if (slot.Contains("right") && sItem.rightEnabled == false)
                {
                    continue;
                }
                string changedSlot = slot.Replace("lower", "upper");
                skel.SetAttachment(changedSlot, "empty");
            }
        }

        sItem.currentSlotIndex = -1;
        sItem.slotInfoText.text = (sItem.currentSlotIndex + 1) + "/" + sItem.attachments.Count;
    }

    /// <summary>
    /// Copies the editor patient to the clipboard as one database row; see
    /// CollectPatientInformation.
    /// </summary>
    public void EditorOutputSave()
    {
        CollectPatientInformation();
    }

    public void EditorToggleVisibility()
    {
        patientEditorIsVisible = !patientEditorIsVisible;

        if (patientEditorIsVisible == false)
        {
            editorVisibleObjects.SetActive(false);
        }
        else
        {
            editorVisibleObjects.SetActive(true);
        }
    }

    /// <summary>
    /// Fills the preview dropdown. The first two entries are the sentinels "" (no action) and
    /// "RESET!". Animations whose names contain death, setup, enter or exit, or are exactly "init",
    /// are left out.
    /// </summary>
    private void LoadEditorAnimationDropdownOptions()
    {
        editorAnimationDropdown.ClearOptions();
        List<string> dropdownOptions = new List<string>();
        dropdownOptions.Add(string.Empty);
        dropdownOptions.Add("RESET!");

        foreach (var item in skel.Data.Animations)
        {
            string animationName = item.Name;
            if (animationName.Contains("death") == true || animationName == "init" || animationName.Contains("setup") == true || animationName.Contains("enter") == true || animationName.Contains("exit") == true)
            {
                continue;
            }
            dropdownOptions.Add(item.Name);
        }

        editorAnimationDropdown.AddOptions(dropdownOptions);
    }

    /// <summary>
    /// Restores the idle body, face and blink loops on tracks 0 to 2 and zeroes the nude slot
    /// alphas. The clothed alphas and isNude are not changed here.
    /// </summary>
    private void EditorAnimationReset()
    {
        patientAnimation.SetAnimation(0, "idle-body-1", true, 0f);
        patientAnimation.SetAnimation(1, "idle-face-1", true, 0f);
        patientAnimation.SetAnimation(2, "eye-blinking", true, 0f);

        skel.FindSlot("nude-arm-upper-left").A = 0f;
        skel.FindSlot("nude-arm-upper-right").A = 0f;
        skel.FindSlot("nude-arm-lower-left").A = 0f;
        skel.FindSlot("nude-arm-lower-right").A = 0f;
        skel.FindSlot("nude-torso").A = 0f;


    }

    /// <summary>
    /// Acts on the caption text rather than the index, so the sentinel entries are recognized by
    /// their text.
    /// </summary>
    public void EditorAnimationDropdown()
    {
        string chosenAnimation = editorAnimationDropdown.captionText.text;
        if(chosenAnimation == string.Empty)
        {
            return; //Dummy
        }
        else if(chosenAnimation == "RESET!")
        {
            EditorAnimationReset();
            return;
        }
        patientAnimation.SetAnimation(0, chosenAnimation, true, 0f);
    }

    /// <summary>
    /// The nude torso attachment is "nude-torso-{race}-{gender}", and track 52 plays the matching
    /// gender setup animation. A new first name is rolled from the gendered pool, and the
    /// nude-torso counter is resynced because its attachment changed here and not through the
    /// editor buttons.
    /// </summary>
    public void EditorGenderChange(string gender)
    {
        currentGender = gender;
        skel.SetAttachment("nude-torso", "nude-torso-" + currentRace + "-" + currentGender);

        if (currentGender == "male")
        {
            genderButtonMale.color = activeToggleButtonColor;
            genderButtonFemale.color = Color.white;
            patientAnimation.SetAnimation(52, "setup-male", false, 0);
        }
        else
        {
            genderButtonMale.color = Color.white;
            genderButtonFemale.color = activeToggleButtonColor;
            patientAnimation.SetAnimation(52, "setup-female", false, 0);
        }

        EditorShufflePatientSheetInfo("firstname");

        SlotInfo sItem = slotInfoList.Find(s => s.slotID == "nude-torso");
        Attachment a = skel.FindSlot(sItem.slots[0]).Attachment;
        sItem.currentSlotIndex = sItem.attachments.IndexOf(a);
        sItem.slotInfoText.text = sItem.currentSlotIndex + 1 + "/" + sItem.attachments.Count;
    }

    /// <summary>
    /// Plays the width setup on track 50 and highlights the button for slim, normal or fat. Any
    /// other width leaves all three buttons white.
    /// </summary>
    public void EditorWidthTorsoChange(string width)
    {
        patientAnimation.SetAnimation(50, "setup-width-body-" + width, false, 0);
        currentBodyWidth = width;

        widthButtonTorso1.color = Color.white;
        widthButtonTorso2.color = Color.white;
        widthButtonTorso3.color = Color.white;

        switch (currentBodyWidth)
        {
            case "slim":
                widthButtonTorso1.color = activeToggleButtonColor;
                break;
            case "normal":
                widthButtonTorso2.color = activeToggleButtonColor;
                break;
            case "fat":
                widthButtonTorso3.color = activeToggleButtonColor;
                break;
        }

    }

    /// <summary>
    /// A new block holds only _Hue. Applying it replaces whatever block the renderer had, so an
    /// overlay colour set earlier on the old block is no longer applied.
    /// </summary>
    public void EditorPatientHueChange(float value)
    {
        patientMBlock = new MaterialPropertyBlock();
        patientMBlock.SetFloat("_Hue", value);
        patientRenderer.SetPropertyBlock(patientMBlock);
        currentPatientHue = value;
    }

    private void ResetPatientHue()
    {
        patientMBlock = new MaterialPropertyBlock();
        patientMBlock.SetFloat("_Hue", 0.0f);
        patientRenderer.SetPropertyBlock(patientMBlock);
        hueSlider.value = 0.0f;
        currentPatientHue = 0.0f;
    }

    /// <summary>
    /// Draws from the sheet-info pools at index 0 by shuffling the pool in place and taking its
    /// first entry. An unknown gender leaves the first name empty. "all" rolls all three fields and
    /// any other type does nothing.
    /// </summary>
    public void EditorShufflePatientSheetInfo(string type)
    {
        string chosenInfo = string.Empty;

        switch (type)
        {
            case "firstname":
                if (currentGender == "male")
                {
                    allPatientSheetInfoValues[0].firstnames_male.Shuffle();
                    chosenInfo = allPatientSheetInfoValues[0].firstnames_male[0];
                }
                else if (currentGender == "female")
                {
                    allPatientSheetInfoValues[0].firstnames_female.Shuffle();
                    chosenInfo = allPatientSheetInfoValues[0].firstnames_female[0];
                }
                firstnameInput.text = chosenInfo;
                break;
            case "lastname":
                allPatientSheetInfoValues[0].lastnames.Shuffle();
                chosenInfo = allPatientSheetInfoValues[0].lastnames[0];
                lastnameInput.text = chosenInfo;
                break;
            case "occupation":
                allPatientSheetInfoValues[0].occupations.Shuffle();
                chosenInfo = allPatientSheetInfoValues[0].occupations[0];
                occupationInput.text = chosenInfo;
                break;
            case "all":
                EditorShufflePatientSheetInfo("firstname");
                EditorShufflePatientSheetInfo("lastname");
                EditorShufflePatientSheetInfo("occupation");
                break;
            default:
                break;

        }
    }

    /// <summary>
    /// Argument is "decalNumber_field", e.g. "3_scale-x" sets decal index 2's x scale slider to 1.
    /// Offsets and rotation reset to 0, and scale and opacity reset to 1.
    /// </summary>
    public void ResetDecalSlider(string decal)
    {
        List<string> parts = decal.Split('_').ToList();
        int decalIndex = int.Parse(parts[0]) - 1;
        string buttonType = parts[1];
        switch (buttonType)
        {
            case "offset-x":
                decalOffsetXSlider[decalIndex].value = 0;
                break;
            case "offset-y":
                decalOffsetYSlider[decalIndex].value = 0;
                break;
            case "scale-x":
                decalScaleXSlider[decalIndex].value = 1;
                break;
            case "scale-y":
                decalScaleYSlider[decalIndex].value = 1;
                break;
            case "rotation":
                decalRotationSlider[decalIndex].value = 0;
                break;
            case "opacity":
                decalOpacitySlider[decalIndex].value = 1;
                break;
        }
    }

    /// <summary>
    /// Rebuilds the sprite dropdowns from the race's allowed decal list. The first time, it also
    /// fills the parent dropdowns and reparents every decal. It then points each of the first ten
    /// sprite dropdowns at its decal's current sprite name. The decal panel is shown only while
    /// this runs if it was hidden.
    /// </summary>
    private void ReloadDecalMenus(bool firstTime)
    {
        if (decalMenusEnabled == false)
        {
            decalMenus.SetActive(true);
        }

        AllowedDecals allowedDecal = allowedDecals.Find(a => a.race == currentRace);
        foreach (var item in decalSpriteDropdowns)
        {
            item.ClearOptions();
            if (allowedDecal != null)
            {
                item.AddOptions(allowedDecal.decalSprites);
            }
        }

        if (firstTime == true)
        {
            foreach (var item in decalParentDropdowns)
            {
                item.ClearOptions();
                List<string> options = new List<string>();
                foreach (var item2 in decalParents)
                {
                    options.Add(item2.name);
                }
                item.AddOptions(options);
            }

            for (int i = 0; i < patientDecals.Count; i++)
            {
                UpdateDecalParent((i + 1).ToString());
            }
        }

        for (int i = 0; i < 10; i++)
        {
            // IndexOf gives -1 when the sprite is not in this race's list.
            if (patientDecals[i].spriteRenderer.sprite != null)
            {
                string spriteName = patientDecals[i].spriteRenderer.sprite.name;
                decalSpriteDropdowns[i].value = allowedDecal.decalSprites.IndexOf(spriteName);
            }
        }

        if (decalMenusEnabled == false)
        {
            decalMenus.SetActive(false);
        }
    }

    /// <summary>
    /// Sets every decal dropdown to index 0 and every decal slider to its default through
    /// ResetDecalSlider, using keys such as "1_offset-x".
    /// </summary>
    public void ResetAllDecals()
    {
        foreach (var item in decalParentDropdowns)
        {
            item.value = 0;
        }
        foreach (var item in decalSpriteDropdowns)
        {
            item.value = 0;
        }
        foreach (var item in decalColorpickers)
        {
            item.value = 0;
        }
        for (int i = 0; i < patientDecals.Count; i++)
        {
            ResetDecalSlider((i + 1).ToString() + "_offset-x");
            ResetDecalSlider((i + 1).ToString() + "_offset-y");
            ResetDecalSlider((i + 1).ToString() + "_scale-x");
            ResetDecalSlider((i + 1).ToString() + "_scale-y");
            ResetDecalSlider((i + 1).ToString() + "_rotation");
            ResetDecalSlider((i + 1).ToString() + "_opacity");
        }
    }

    /// <summary>
    /// These slider handlers return early during ResyncEntireEditor, so loading slider values does
    /// not write them back onto the decals mid-load.
    /// </summary>
    public void UpdateDecalOffset(string decal)
    {
        if (isResyncingEntireEditor == true)
        {
            return;
        }

        int decalIndex = int.Parse(decal) - 1;
        Vector2 pos = new Vector2(decalOffsetXSlider[decalIndex].value, decalOffsetYSlider[decalIndex].value);
        patientDecals[decalIndex].decalTransform.localPosition = pos;
    }

    public void UpdateDecalScale(string decal)
    {
        if (isResyncingEntireEditor == true)
        {
            return;
        }

        int decalIndex = int.Parse(decal) - 1;
        Vector2 scale = new Vector2(decalScaleXSlider[decalIndex].value, decalScaleYSlider[decalIndex].value);
        patientDecals[decalIndex].decalTransform.localScale = scale;
    }

    public void UpdateDecalRotation(string decal)
    {
        if (isResyncingEntireEditor == true)
        {
            return;
        }

        int decalIndex = int.Parse(decal) - 1;
        float rot = decalRotationSlider[decalIndex].value;
        patientDecals[decalIndex].decalTransform.localEulerAngles = new Vector3(0f, 0f, rot);
    }

    public void UpdateDecalOpacity(string decal)
    {
        if(isResyncingEntireEditor == true)
        {
            return;
        }

        int decalIndex = int.Parse(decal) - 1;
        float op = decalOpacitySlider[decalIndex].value;
        // Changes only alpha and keeps the decal's tint colour.
        patientDecals[decalIndex].spriteRenderer.color = new Color(patientDecals[decalIndex].spriteRenderer.color.r, patientDecals[decalIndex].spriteRenderer.color.g, patientDecals[decalIndex].spriteRenderer.color.b, op);
    }

    /// <summary>
    /// Every race except "anchor" gets a random hair sprite on decal 5 with parent option 1.
    /// Random.Range with ints excludes maxRange, so a range of 2 to 6 yields 2, 3, 4 or 5. The
    /// decal panel is shown only while the dropdowns are set.
    /// </summary>
    private void RandomizeHairDecal()
    {
        if (currentRace != "anchor")
        {
            if (decalMenusEnabled == false)
            {
                decalMenus.SetActive(true);
            }

            decalParentDropdowns[4].value = 1;
            HairDecalRange range = hairDecalRanges.Find(hdc => hdc.race == currentRace);
            decalSpriteDropdowns[4].value = Random.Range(range.minRange, range.maxRange);
            UpdateDecalSprite("5");
            if (decalMenusEnabled == false)
            {
                decalMenus.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Loads "patient-decals/" plus the dropdown caption from Resources. An unknown name loads null
    /// and clears the decal sprite.
    /// </summary>
    public void UpdateDecalSprite(string decal)
    {
        if (isResyncingEntireEditor == true)
        {
            return;
        }

        int decalIndex = int.Parse(decal) - 1;
        string spriteName = decalSpriteDropdowns[decalIndex].captionText.text;
        Sprite s = null;
        s = Resources.Load("patient-decals/" + decalSpriteDropdowns[decalIndex].captionText.text, typeof(Sprite)) as Sprite;
        patientDecals[decalIndex].spriteRenderer.sprite = s;
    }

    /// <summary>
    /// Reparents the decal to the chosen body part and orders it at the parent's sorting order plus
    /// its index, so a higher-numbered decal draws above a lower one on the same parent. Offset,
    /// rotation and scale are reapplied from the sliders afterwards, because SetParent keeps the
    /// world pose and changes the local values.
    /// </summary>
    public void UpdateDecalParent(string decal)
    {
        if (isResyncingEntireEditor == true)
        {
            return;
        }

        int decalIndex = int.Parse(decal) - 1;
        PatientDecalParent parent = decalParents.Find(p => p.name == decalParentDropdowns[decalIndex].captionText.text);
        patientDecals[decalIndex].decalTransform.SetParent(parent.transform);
        patientDecals[decalIndex].spriteRenderer.sortingOrder = parent.sortingOrder + decalIndex;
        UpdateDecalOffset(decal);
        UpdateDecalRotation(decal);
        UpdateDecalScale(decal);

        if (parent.onlyNude == true)
        {
            patientDecals[decalIndex].isNudeDecal = true;
        }
        else
        {
            patientDecals[decalIndex].isNudeDecal = false;
        }
        DecalNudeSync(decalIndex);
        patientDecals[decalIndex].parent = parent;
    }

    /// <summary>
    /// A nude-only decal shows only while the patient is nude. Any other decal hides only when the
    /// patient is nude and its parent is marked isOnClothes.
    /// </summary>
    private void DecalNudeSync(int decalIndex)
    {
        if (patientDecals[decalIndex].isNudeDecal == true)
        {
            if (isNude == true)
            {
                patientDecals[decalIndex].spriteRenderer.enabled = true;
            }
            else
            {
                patientDecals[decalIndex].spriteRenderer.enabled = false;
            }
        }
        else
        {
            if (isNude == true && patientDecals[decalIndex].parent.isOnClothes == true)
            {
                patientDecals[decalIndex].spriteRenderer.enabled = false;
            }
            else
            {
                patientDecals[decalIndex].spriteRenderer.enabled = true;
            }
        }
    }

    /// <summary>
    /// Swaps between the decal panel and the other editor panels, and tints the toggle while decals
    /// are shown.
    /// </summary>
    public void EditorToggleDecalMenus()
    {
        decalMenusEnabled = !decalMenusEnabled;
        nonDecalMenus.SetActive(!decalMenusEnabled);
        decalMenus.SetActive(decalMenusEnabled);
        if(decalMenusEnabled == true)
        {
            decalMenuToggle.color = activeToggleButtonColor;
        }
        else
        {
            decalMenuToggle.color = Color.white;
        }
    }

    /// <summary>
    /// Each entry has twelve '_' fields: sprite, parent, posX, posY, scaleX, scaleY, rotation,
    /// isNude, r, g, b, a. Numbers are parsed with the invariant culture, so "0.5" always means one
    /// half. Sprite and parent names therefore cannot contain '_', and a parent name not in
    /// decalParents gives null.
    /// </summary>
    private void LoadDecals()
    {
        for (int i = 0; i < decalInfos.Count; i++)
        {
            List<string> parts = decalInfos[i].Split('_').ToList();
            Sprite s;
            PatientDecalParent parent;

            s = Resources.Load("patient-decals/" + parts[0], typeof(Sprite)) as Sprite;
            parent = decalParents.Find(p => p.name == parts[1]);
            Vector2 pos = new Vector2(float.Parse(parts[2], CultureInfo.InvariantCulture), float.Parse(parts[3], CultureInfo.InvariantCulture));
            Vector2 scale = new Vector2(float.Parse(parts[4], CultureInfo.InvariantCulture), float.Parse(parts[5], CultureInfo.InvariantCulture));
            float rot = float.Parse(parts[6], CultureInfo.InvariantCulture);

            patientDecals[i].parent = parent;
            patientDecals[i].decalTransform.SetParent(parent.transform);
            patientDecals[i].spriteRenderer.sprite = s;
            patientDecals[i].decalTransform.localPosition = pos;
            patientDecals[i].decalTransform.localScale = scale;
            patientDecals[i].decalTransform.localEulerAngles = new Vector3(0, 0, rot);
            patientDecals[i].spriteRenderer.sortingOrder = parent.sortingOrder + i;
            patientDecals[i].isNudeDecal = bool.Parse(parts[7]);
            patientDecals[i].opacity = float.Parse(parts[11], CultureInfo.InvariantCulture);
            patientDecals[i].spriteRenderer.color = new Color(float.Parse(parts[8], CultureInfo.InvariantCulture), float.Parse(parts[9], CultureInfo.InvariantCulture), float.Parse(parts[10], CultureInfo.InvariantCulture), float.Parse(parts[11], CultureInfo.InvariantCulture));
            DecalNudeSync(i);
        }
    }

    /// <summary>
    /// Lists one entry per recipe of the current act as "act_index", e.g. "2_1" through "2_12",
    /// after an empty first entry that EditorLoadPatient ignores.
    /// </summary>
    private void RefreshLoadPatientDropdown()
    {
        loadPatientDropdown.ClearOptions();
        List<string> options = new List<string>();
        options.Add(string.Empty);

        BlockManager.ActRecipeList list = blockManager.actRecipeLists.Find(a => a.act == currentAct);
        for (int i = 0; i < list.recipeList.Count; i++)
        {
            options.Add(currentAct.ToString() + "_" + (i + 1).ToString());
        }
        loadPatientDropdown.AddOptions(options);
        loadPatientDropdown.value = 0;
    }

    /// <summary>
    /// Only a two-part caption loads, so the empty first option does nothing. After SetPatient the
    /// UI is resynced to the loaded patient. LoadDecals runs again at the end, after the menus were
    /// reloaded, so the decals finish exactly as stored in decalInfos.
    /// </summary>
    public void EditorLoadPatient()
    {
        List<string> parts = loadPatientDropdown.captionText.text.Split('_').ToList();
        if (parts.Count == 2)
        {
            currentAct = int.Parse(parts[0]);
            currentPosition = int.Parse(parts[1]);
            SetPatient();
            patientAnimation.SetAnimation(0, "idle-body-1", true, 0);
            LoadEditorAnimationDropdownOptions();
            SetCorrectEditorSlotGOs();
            LoadDecals();
            ResyncEntireEditor();
            ReloadDecalMenus(false);
            LoadDecals();
        }
    }

    /*_______________________________PATIENT TRANSITIONER_______________________________*/

    // --- Check if you need to change game state ---

    public void NextPatient()
    {
        // Starts NextPatientRoutine only when no run is active, and logs an error otherwise.
        if (isNextPatientRoutine == false)
        {
            StopCoroutine("NextPatientRoutine");
            StartCoroutine(NextPatientRoutine());
        }
        else
        {
            Debug.LogError("NextPatient Error: Tried NextPatient while it was still running. This shouldn't have happened  - please submit a bug report.");
        }
    }

    /// <summary>
    /// Clears the old patient and loads the next one. It waits for dialogue, burnables, the mixer,
    /// the oven, any act change, any death reset and the bell, and only then prepares and runs the
    /// recipe. isNextPatientRoutine stays true from the first line to the last.
    /// </summary>
    private IEnumerator NextPatientRoutine()
    {
        isNextPatientRoutine = true;

        // Reaching act 5, position 27 switches the epilogue on. From then on no session save is
        // made after the bell.
        if(epilogueIsActive == false && currentAct == 5 && currentPosition == 27)
        {
            epilogueIsActive = true;
        }

        // In the epilogue loop, the menu sign drops once from the third loop on. currentPosition
        // is stepped back by one each loop, while SetPatient picks the actual epilogue patient.
        if(epilogueLoopActive == true)
        {
            epilogueLoopCount++;
            if(epilogueMenuSignIsOut == false && epilogueLoopCount >= 3)
            {
                MasterAudio.PlaySound("ledger-slide");
                MasterAudio.PlaySound("patient-cured");
                epilogueMenuSignSkel.gameObject.SetActive(true);
                epilogueMenuSignSkel.state.SetAnimation(0, "idle", true);
                epilogueMenuSignSkel.state.SetAnimation(1, "down", false);
                epilogueMenuSignIsOut = true;
            }

            currentPosition--;


        }

        patientStatus = "init";
        bool waitingForLastDialogues = false;
        // After waiting for a dialogue to finish, a further second passes before cleanup. If none
        // was playing, cleanup starts at once.
        while (DialogueManager.instance.isDialoguePlaying == true)
        {
            waitingForLastDialogues = true;
            yield return new WaitForEndOfFrame();
        }
        if (waitingForLastDialogues == true)
        {
            yield return new WaitForSeconds(1f);
        }

        bool canActivateAlmanach = true;

        SkipBell s = skipBellList.Find(a => a.act == currentAct && a.pos == currentPosition);
        if (s != null)
        {
            canActivateAlmanach = false;
        }

        // The almanac opens between patients only if it is owned, the current position is not in
        // skipBellList, and no act change is running.
        if(canActivateAlmanach == true && isChangingAct == false)
        {
            if (savegameSystem.persistentTriggers.Find(t => t.triggerID == "almanach-acquired").triggerBool == true)
            {
                almanachManager.ActivateAlmanach(false);
            }
        }

        // Per-patient event counters reset, so one-shot events fire again on the next patient.
        ResetEventVariables();
        switcheritisActive = false;

        MosquitoScript.mosquitoTimer = 0f;
        // Frees every attachment slot of its egg, mosquito and symptom occupancy.
        foreach (var item in allAttachmentSlots)
        {
            item.occEgg = false;
            item.occMosquito = false;
            item.occSym = false;
        }

        // The burn sheet slides down on the first frame that burnables remain and stays until the
        // counter reaches zero. It is raised again only if it came down, after 0.4 s more if its
        // down animation is still the current one.
        bool burnSheetEnabled = false;
        while (burnableCounter > 0)
        {
            if (burnSheetEnabled == false)
            {
                burnSheetEnabled = true;
                MasterAudio.PlaySound("burn-sheet-falling");
                burnSheetSkel.state.SetAnimation(0, "down", false);
                burnSheetSkel.state.AddAnimation(0, "idle", true, 0f);
            }
            yield return new WaitForEndOfFrame();
        }



        WunderTool.instance.WundertoolSwitch("hand",0);

        if (burnSheetEnabled == true)
        {
            if (burnSheetSkel.AnimationName == "down")
            {
                yield return new WaitForSeconds(0.4f);
            }
            burnSheetSkel.state.SetAnimation(0, "up", false);
        }

        // Only acts 1 to 3 have the mixer. They wait until its spawned ingredient is gone.
        if (currentAct < 4)
        {
            while (MixerScript.instance.ingredientWasSpawned == true)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        // Waits until the oven is below full ash and no scraps are spawned.
        while (ovenManager.currentAsh >= ovenManager.maxAsh || ScrapScript.scrapsSpawned > 0)
        {
            yield return new WaitForEndOfFrame(); //Wait till Oven is empty
        }

        blockManager.DespawnSymptoms(false);
        hiddenBodyParts.Clear();
        BurnableCheck.ResetEverything();
        SetSoulPain(true);
        savegameSystem.ResetAllResettableTriggers();
        savegameSystem.SaveAllPersistentSymptoms();

        // A crystal-man patient is switched back to normal render layers before the next one.
        if (crystalManActive == true)
        {
            crystalManActive = false;
            CrystalManSwitch();
        }

        // During an act change the oven door resets, then the routine waits until ChangeAct clears
        // isChangingAct.
        if (isChangingAct == true)
        {
            ovenManager.ResetOvenDoor();
            while (isChangingAct == true)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        // Holds here while RestartGameRoutine fades the screen after a death.
        while (waitingForDeathReset == true)
        {
            yield return new WaitForEndOfFrame();
        }

        if(blockManager.activeRecipe != null)
        {
            blockManager.activeRecipe = null;
        }


        if (OnPatientStateChange != null)
        {
            OnPatientStateChange("nextpatient");
        }

        puppetManager.ResetPuppet();
        EdibleManager.instance.ResetEverything();
        IKManager.instance.ResetEverything();
        SymptomManager.instance.zIncrease = 0.01f;
        patientAnimation.ResetPatientAnimation();
        yield return new WaitForEndOfFrame();

        burnableCounter = 0;

        // A second check on the ash, this time for exactly full, so the next patient does not
        // start sliding in while the full-ash animation plays.
        while (ovenManager.currentAsh == ovenManager.maxAsh) //Whait for animation to stop on full ash so a new patient doesn't start sliding
        {
            yield return new WaitForEndOfFrame();
        }

        SkipBell skipBellAlt = skipBellList.Find(b => b.act == currentAct && b.pos == currentPosition);
        // With no skipBellList entry, the bell is made active and the routine waits for BellRung.
        // A skipped bell leaves waitingForBell false, so the wait below passes at once.
        if(skipBellAlt == null)
        {
            waitingForBell = true;
            bellManager.SendEvent("make-active");

            // No save happens before the first patient of a run or during the epilogue.
            if (firstPatientLoaded == true && epilogueIsActive == false)
            {
                SavegameSystem.instance.SaveSessionSavegame();
                SavegameSystem.instance.SaveScrapsSavegame();
            }
        }
        firstPatientLoaded = true;

        while (waitingForBell == true)
        {
            yield return new WaitForEndOfFrame();
        }

        // From act 5 position 21 on, the "bg-changed" trigger records whether the previous patient
        // died.
        if (currentAct == 5 && currentPosition > 20)
        {
            if (patientWasDead == true)
            {
                savegameSystem.persistentTriggers.Find(t => t.triggerID =="bg-changed").triggerBool = true;
            }
            else
            {
                savegameSystem.persistentTriggers.Find(t => t.triggerID == "bg-changed").triggerBool = false;
            }
        }

        // Collecting any almanac scrap marks the almanac as acquired. An owned almanac is closed
        // while the next patient is loaded.
        if (savegameSystem.persistentTriggers.Find(t => t.triggerID == "almanach-acquired").triggerBool == false) //Almanach has not been found yet by player
        {
            if (AlmanachManager.instance.scraps.FindAll(a => a.isCollected).Count > 0) //Almanach was collected by player
            {
                savegameSystem.persistentTriggers.Find(t => t.triggerID == "almanach-acquired").triggerBool = true;
            }
        }
        if (savegameSystem.persistentTriggers.Find(t => t.triggerID == "almanach-acquired").triggerBool == true)
        {
            almanachManager.DeactivateAlmanach();
        }

        yield return new WaitForEndOfFrame();

        // The dialogue pitch is rerolled only for a new patient, so a patient repeated after a
        // death keeps the same voice pitch.
        if (patientWasDead == false)
        {
            DialogueManager.instance.randomBlaPitch = Random.Range(-0.04f, 0.04f);
        }

        blockManager.StopAllCoroutines();
        // The recipe is prepared before SetPatient, because SetPatient can read the test-machine
        // act and position from BlockManager.
        blockManager.PrepareRecipe(patientWasDead);
        SetPatient();

        DialogueManager.instance.AbortAllDialogues();
        DialogueManager.instance.SetPatientDialogueStyle(currentRace, skel.FindSlot("head").Attachment.Name);
        DialogueManager.instance.SetSteinDialogueStyle("stein-default");

        // Several frame waits and 0.1 s pass between SetPatient and ExecuteRecipe.
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.1f);
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // Counts consecutive deaths. Any patient who did not die resets the count to 0.
        if (patientWasDead == true)
        {
            patientDeathCounter++;
        }
        else
        {
            patientDeathCounter = 0;
        }

        blockManager.ExecuteRecipe();
        SetIKColliderRadius();

        // The candle holder comes out only when the recipe has a candle and a stein is present.
        // Act 5 position 21 after a survived patient is left out, and positions 22 to 25 wait 1.1
        // s first. Without a candle, the candle sprite is hidden.
        if (blockManager.activeRecipe.noCandle == false && healthManager.steinStatus != HealthManager.SteinStatus.noStein)
        {
            if (patientWasDead == false && currentAct == 5 && currentPosition == 21)
            {
                //Wait for NextPatientRoutine in Almanach Act 5 Patient 21
            }
            else
            {
                if (currentAct == 5 && currentPosition > 21 && currentPosition < 26)
                {
                    yield return new WaitForSeconds(1.1f);
                }
                healthManager.ExtendCandleHolder();
            }
        }
        else
        {
            candleSpriteRenderer.enabled = false;
        }

        SpiderScript.ResetSpiderPoints();
        SetAmbientAudio(false, 0);
        ovenManager.tempAsh = 0;
        // Cleared last, because SetAmbientAudio just above still reads whether the patient died.
        patientWasDead = false;

        Debug.Log("Patient: " + blockManager.activeRecipe.recipeID);
        isNextPatientRoutine = false;
    }

    /// <summary>
    /// Coal patients get IK grab colliders of radius 0.8 on both arms and the head, and every other
    /// race gets 0.45.
    /// </summary>
    private void SetIKColliderRadius()
    {
        if (currentRace == "coal")
        {
            IKManager.instance.armLeftTarget.GetComponent<CircleCollider2D>().radius = 0.8f;
            IKManager.instance.armRightTarget.GetComponent<CircleCollider2D>().radius = 0.8f;
            IKManager.instance.headTarget.GetComponent<CircleCollider2D>().radius = 0.8f;
        }
        else
        {
            IKManager.instance.armLeftTarget.GetComponent<CircleCollider2D>().radius = 0.45f;
            IKManager.instance.armRightTarget.GetComponent<CircleCollider2D>().radius = 0.45f;
            IKManager.instance.headTarget.GetComponent<CircleCollider2D>().radius = 0.45f;
        }
    }

    /// <summary>
    /// Copies the loaded patient back into every editor control while isResyncingEntireEditor
    /// suppresses the decal and race handlers. It ends by forcing the clothed look with all side
    /// toggles on.
    /// </summary>
    private void ResyncEntireEditor()
    {
        isResyncingEntireEditor = true;
        firstnameInput.text = currentFirstName;
        lastnameInput.text = currentLastName;
        occupationInput.text = currentOccupation;
        toggleNudeButton.color = Color.white;
        EditorWidthTorsoChange(currentBodyWidth);

        // Matches the dropdown option by text, so option labels must equal the race keys.
        editorRaceDropdown.value = editorRaceDropdown.options.FindIndex(o => o.text == currentRace);

        if (currentGender == "male")
        {
            genderButtonMale.color = activeToggleButtonColor;
            genderButtonFemale.color = Color.white;
        }
        else
        {
            genderButtonMale.color = Color.white;
            genderButtonFemale.color = activeToggleButtonColor;
        }

        hueSlider.value = currentPatientHue;

        GetSlotInfo();

        foreach (var item in slotInfoList)
        {
            Spine.Slot firstSlot = skel.FindSlot(item.slots[0]);
            Color slotColor = new Color(firstSlot.R, firstSlot.G, firstSlot.B, firstSlot.A);
            // Picks the palette entry exactly equal to the slot's colour, and -1 when none
            // matches.
            int pickerIndex = slotTintList.FindIndex(c => c == slotColor);
            item.colorPicker.value = pickerIndex;
            
            if(item.leftToggle != null)
            {
                item.leftToggle.isOn = true;
                item.leftEnabled = true;
            }
            if (item.rightToggle != null)
            {
                item.rightToggle.isOn = true;
                item.rightEnabled = true;
            }
        }

        if (decalMenusEnabled == false)
        {
            decalMenus.SetActive(true);
        }

        // Each decal's sprite, parent, colour, transform and opacity are pushed into its controls.
        // The sprite name is looked up in the race's allowed list.
        for (int i = 0; i < patientDecals.Count; i++)
        {
            patientDecals[i].spriteRenderer.enabled = true;
            decalSpriteDropdowns[i].value = allowedDecals.Find(d => d.race == currentRace).decalSprites.FindIndex(s => s == patientDecals[i].spriteRenderer.sprite.name);


            decalParentDropdowns[i].value = decalParents.FindIndex(p => p.name == patientDecals[i].parent.name);

            decalColorpickers[i].value = slotTintList.FindIndex(c => c == patientDecals[i].spriteRenderer.color);

            decalOffsetXSlider[i].value = patientDecals[i].decalTransform.localPosition.x;
            decalOffsetYSlider[i].value = patientDecals[i].decalTransform.localPosition.y;
            decalScaleXSlider[i].value = patientDecals[i].decalTransform.localScale.x;
            decalScaleYSlider[i].value = patientDecals[i].decalTransform.localScale.y;
            decalRotationSlider[i].value = patientDecals[i].decalTransform.localEulerAngles.z;
            decalOpacitySlider[i].value = patientDecals[i].opacity;
        }

        if (decalMenusEnabled == false)
        {
            decalMenus.SetActive(false);
        }

        skel.FindSlot("clothed-arm-upper-left").A = 1f;
        skel.FindSlot("clothed-arm-upper-right").A = 1f;
        skel.FindSlot("clothed-arm-lower-left").A = 1f;
        skel.FindSlot("clothed-arm-lower-right").A = 1f;
        skel.FindSlot("clothed-torso").A = 1f;

        skel.FindSlot("nude-arm-upper-left").A = 0f;
        skel.FindSlot("nude-arm-upper-right").A = 0f;
        skel.FindSlot("nude-arm-lower-left").A = 0f;
        skel.FindSlot("nude-arm-lower-right").A = 0f;
        skel.FindSlot("nude-torso").A = 0f;
        isResyncingEntireEditor = false;
    }

    /// <summary>
    /// Loads the patient's row into the skeleton. Fields 0 to 4 are names, occupation, gender and
    /// race, field 5 is width, field 6 is hue, fields 7 to 16 are the ten decals, then one
    /// attachment per slot from field 17 and one "r_g_b_a" colour per slot from field 45.
    /// </summary>
    private void SetPatient()
    {
        int currentActCopy = currentAct;
        int currentPositionCopy = currentPosition;

        // In the epilogue loop, a random act with positions left is chosen, then a random position
        // in it, which is removed so it does not repeat until the pools are refilled. Refilling
        // happens only when five lists are empty. The real act and position are restored at the
        // end.
        if(epilogueLoopActive == true)
        {
            List<int> possibleActs = new List<int>();
            
            if(allowedEpiloguePositions.FindAll(a => a.list.Count == 0).Count == 5)
            {
                RefillEpiloguePositions();
            }

            for (int i = 0; i < allowedEpiloguePositions.Count; i++)
            {
                if (allowedEpiloguePositions[i].list.Count > 0)
                {
                    possibleActs.Add(i + 1);
                }
            }
            possibleActs.Shuffle();
            currentAct = possibleActs[0];

            allowedEpiloguePositions[currentAct - 1].list.Shuffle();
            currentPosition = allowedEpiloguePositions[currentAct - 1].list[0];
            allowedEpiloguePositions[currentAct - 1].list.RemoveAt(0);

        }

        isNude = false;
        string patientID;

        // The test machine in BlockManager overrides which row is loaded.
        if(blockManager.testMachineEnabled == true)
        {
            patientID = "p" + blockManager.testMachineAct + "_" + blockManager.testMachinePosition;
        }
        else
        {
            patientID = "p" + currentAct + "_" + currentPosition;
        }

        int index = allPatientAttributes.IndexOf(patientID);

        // An empty info list marks a position with no patient. The method returns before touching
        // the skeleton.
        if (allPatientAttributesValues[index].info.Count == 0)
        {
            noPatient = true;
            return;
        }

        noPatient = false;
        currentFirstName = allPatientAttributesValues[index].info[0];
        currentLastName = allPatientAttributesValues[index].info[1];
        currentOccupation = allPatientAttributesValues[index].info[2];
        currentGender = allPatientAttributesValues[index].info[3];
        currentRace = allPatientAttributesValues[index].info[4];

        // A fresh block holds only the loaded hue, replacing any overlay or saturation from the
        // previous patient.
        patientMBlock = new MaterialPropertyBlock();
        currentPatientHue = float.Parse(allPatientAttributesValues[index].info[6], CultureInfo.InvariantCulture);
        patientMBlock.SetFloat("_Hue", currentPatientHue);
        patientRenderer.SetPropertyBlock(patientMBlock);

        decalInfos.Clear();
        for (int i = 0; i < 10; i++)
        {
            decalInfos.Add(allPatientAttributesValues[index].info[i + 7]);
        }
        LoadDecals();

        // The race can change between patients, so the skeleton is rebuilt with listeners
        // detached, and skel is re-read.
        patientAnimation.DestroyAnimationListeners();
        skeletonAnimation.skeletonDataAsset = patientSkeletons.Find(p => p.race == currentRace).skeletonDataAsset;
        skeletonAnimation.Initialize(true);
        skel = skeletonAnimation.skeleton;
        patientAnimation.SetAnimationListeners();

        // Every slot is reset to white before the row's colours are applied.
        foreach (var item in skel.Slots)
        {
            item.SetColor(new Color(1f, 1f, 1f, 1f));
        }

        List<Spine.Slot> skelSlots = skel.Slots.ToList();

        // Slot i takes field 17 + i as its attachment and field 45 + i as its colour. The colour
        // fields start 28 after the attachment fields, so a row holds at most 28 slots per block.
        for (int i = 0; i < skel.Slots.Count; i++)
        {
            string currentSlotName = skelSlots[i].ToString();
            string attachmentToGo = allPatientAttributesValues[index].info[i + 17];
            string colorToGo = allPatientAttributesValues[index].info[i + 45];


            skel.SetAttachment(currentSlotName, attachmentToGo);
            skelSlots[i].SetColor(ColorStringParser(colorToGo));
        }

        // Starts clothed: clothed slots opaque, nude slots transparent, which matches isNude =
        // false above.
        skel.FindSlot("clothed-arm-upper-left").A = 1f;
        skel.FindSlot("clothed-arm-upper-right").A = 1f;
        skel.FindSlot("clothed-arm-lower-left").A = 1f;
        skel.FindSlot("clothed-arm-lower-right").A = 1f;
        skel.FindSlot("clothed-torso").A = 1f;

        skel.FindSlot("nude-arm-upper-left").A = 0f;
        skel.FindSlot("nude-arm-upper-right").A = 0f;
        skel.FindSlot("nude-arm-lower-left").A = 0f;
        skel.FindSlot("nude-arm-lower-right").A = 0f;
        skel.FindSlot("nude-torso").A = 0f;

        // Width setup goes on track 51, gender setup on 52 and head setup on 53.
        if (allPatientAttributes[index] != "nopatient")
        {
            currentBodyWidth = allPatientAttributesValues[index].info[5];
            patientAnimation.SetAnimation(51, "setup-width-body-" + currentBodyWidth, false, 0);

            if (currentGender == "male")
                patientAnimation.SetAnimation(52, "setup-male", false, 0);
            else
                patientAnimation.SetAnimation(52, "setup-female", false, 0);

            if (skel.FindSlot("head").Attachment.Name != "empty")
                patientAnimation.SetAnimation(53, "setup-" + skel.FindSlot("head").Attachment.Name, false, 0);
        }

        if(epilogueLoopActive == true)
        {
            currentAct = currentActCopy;
            currentPosition = currentPositionCopy;
        }
    }

    /// <summary>
    /// Parses "r_g_b_a" with the invariant culture, e.g. "1_0.5_0.5_1" gives a half-red-green tint
    /// at full alpha. Fewer than four parts throws.
    /// </summary>
    private Color ColorStringParser(string colorString)
    {
        Color newColor;

        List<string> parts = colorString.Split('_').ToList();

        newColor = new Color(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture), float.Parse(parts[3], CultureInfo.InvariantCulture));
        return newColor;
    }

    /*_______________________________PATIENT INITIALISATION SEQUENCES_______________________________*/

    public void PatientEntry()
    {
        // Drops the patient sheet only for a real patient, and starts the entry animation, first
        // face and blink loop on tracks 0 to 2. The oven parts other than index 0 go to the back
        // layer while the patient walks in.
        if (noPatient == false)
        {
            patientSheetControl.PatientSheetStart();
            MasterAudio.PlaySound("patient-sheet-falling");
        }
        if (OnPatientStateChange != null)
        {
            OnPatientStateChange("entering");
        }

        patientAnimation.SetAnimation(0, patientAnimation.currentAnimationPool.entryAnimation, false, 0);
        patientAnimation.SetAnimation(1, patientAnimation.currentAnimationPool.facePool[0], false, 0);
        patientAnimation.SetAnimation(2, patientAnimation.currentAnimationPool.blinkingAnimation, true);
        MasterAudio.PlaySound("patient-entering-" + currentRace);

        for (int i = 0; i < ovenRenderers.Count; i++)
        {
            if (i != 0)
            {
                ovenRenderers[i].sortingLayerName = "patients-back";
            }
        }
    }

    public void PatientEntered()
    {
        // The mouth hitbox and persistent attachment areas are enabled only after the patient has
        // fully entered.
        mouthHitboxCollider.enabled = true;
        patientStatus = "entered";
        if (OnPatientStateChange != null)
        {
            OnPatientStateChange("entered");
        }

        for (int i = 0; i < ovenRenderers.Count; i++)
        {
            if (i != 0)
            {
                ovenRenderers[i].sortingLayerName = "patients-front";
            }
        }

        foreach (var item in blockManager.persistentAttachmentAreas)
        {
            item.areaIsEnabled = true;
        }
    }

    /*_______________________________PATIENT EXIT SEQUENCES_______________________________*/

    public void PatientExit()
    {
        // The next position (currentPosition + 1) is checked against skipBellList before the
        // almanac is opened on exit.
        bool canActivateAlmanach = true;

        SkipBell s = skipBellList.Find(a => a.act == currentAct && a.pos == currentPosition + 1);
        if (s != null)
        {
            canActivateAlmanach = false;
        }

        if (canActivateAlmanach == true)
        {
            if (savegameSystem.persistentTriggers.Find(t => t.triggerID == "almanach-acquired").triggerBool == true)
            {
                almanachManager.ActivateAlmanach(false);
            }
        }
        WunderTool.instance.WundertoolSwitch("hand", 0);
        mouthHitboxCollider.enabled = false;
        patientStatus = "exiting";
        foreach (var item in blockManager.persistentAttachmentAreas)
        {
            item.areaIsEnabled = false;
        }
        StartCoroutine(PatientExitRoutine());
    }

    /// <summary>
    /// Dresses a nude patient behind the curtain (1.2 s) and clears any IK challenge (0.8 s). It
    /// waits for the glow button and any dialogue, waits 0.4 s with a damaged stein or 0.05 s with
    /// none, then plays the exit. The ambient call uses offset 1 so it looks at the next position.
    /// </summary>
    private IEnumerator PatientExitRoutine()
    {
        //Closes curtains if patient is undressed
        if(noPatient == false)
        {
            if (isNude == true)
            {
                StartCoroutine("CurtainRoutine");
                yield return new WaitForSeconds(1.2f);
            }

            if (ikManager.didSpawnIKChallenge == true)
            {
                ikManager.ResetAllHandlers();
                yield return new WaitForSeconds(0.8f);
            }
        }

        while (healthManager.glowButtonWaiting == true)
        {
            yield return new WaitForEndOfFrame();
        }

        switch (healthManager.steinStatus)
        {
            case HealthManager.SteinStatus.steinDamaged:
                yield return new WaitForSeconds(0.4f);
                break;

            case HealthManager.SteinStatus.noStein:
                yield return new WaitForSeconds(0.05f);
                break;
        }
        while (DialogueManager.instance.isDialoguePlaying == true)
        {
            yield return new WaitForEndOfFrame();
        }

        for (int i = 0; i < ovenRenderers.Count; i++)
        {
            if (i != 0)
            {
                ovenRenderers[i].sortingLayerName = "patients-back";
            }
        }

        MasterAudio.PlaySound("patient-exiting-" + currentRace);
        patientAnimation.SetAnimation(0, patientAnimation.currentAnimationPool.exitAnimation, false, 0);
        SetAmbientAudio(false, 1);
    }

    /// <summary>
    /// Checks the oven after the patient has left and brings the oven parts back to the front
    /// layer.
    /// </summary>
    public void PatientExited()
    {
        patientStatus = "exited";
        ovenManager.TestIfOvenIsFull();

        for (int i = 0; i < ovenRenderers.Count; i++)
        {
            if (i != 0)
            {
                ovenRenderers[i].sortingLayerName = "patients-front";
            }
        }
    }

    /// <summary>
    /// Restores changed triggers and clears burnables and the mixer ingredient. A clothed patient
    /// loses the nude attachments first. The death animation is the pool's custom one if set,
    /// otherwise a random generic one, on track 0 with the face and blink tracks cleared.
    /// </summary>
    public void PatientDeath()
    {
        DialogueManager.instance.TextLockContinue();
        OverlayManager.instance.StopOverlay();
        patientWasDead = true;
        burnableCounter = 0;
        MixerScript.instance.ingredientWasSpawned = false;
        savegameSystem.RestoreAllChangedTriggers();

        for (int i = 0; i < ovenRenderers.Count; i++)
        {
            if (i != 0)
            {
                ovenRenderers[i].sortingLayerName = "patients-back";
            }
        }

        mouthHitboxCollider.enabled = false;
        if (ikManager.didSpawnIKChallenge == true)
        {
            ikManager.ResetAllHandlers();
        }

        if (isNude == false) //Get rid of nude layer
        {
            skel.SetAttachment("nude-torso", "empty");
            skel.SetAttachment("nude-arm-upper-left", "empty");
            skel.SetAttachment("nude-arm-upper-right", "empty");
            skel.SetAttachment("nude-arm-lower-left", "empty");
            skel.SetAttachment("nude-arm-lower-right", "empty");
        }

        patientAnimation.deathAnimations.Shuffle();
        patientAnimation.ClearTrack(1);
        patientAnimation.ClearTrack(2);
        if (patientAnimation.currentAnimationPool.customDeathAnimation == string.Empty)
        {
            patientAnimation.SetAnimation(0, patientAnimation.deathAnimations[0], false, 0);
        }
        else
        {
            patientAnimation.SetAnimation(0, patientAnimation.currentAnimationPool.customDeathAnimation, false, 0);
        }
    }

    /*_______________________________SYMPTOM SETUPS_______________________________*/

    public void PreventBoneRotation(string bone, GameObject symptom)
    {
        // The side comes from the symptom's area split on '-'. "arm-upper-left" gives "left", and
        // any area without "left" is treated as "right". The bone object name is bone + side.
        List<string> areaList = symptom.GetComponent<StatusManager>().attachmentSlot.area.Split('-').ToList();
        string side;
        if (areaList.Contains("left") == true)
        {
            side = "left";
        }
        else
        {
            side = "right";
        }
        GameObject.Find(bone + side).GetComponent<SkeletonUtilityBone>().rotation = false;
        nonRotatingBones.Add(GameObject.Find(bone + side).GetComponent<SkeletonUtilityBone>());
    }

    /// <summary>
    /// Turns rotation back on for every bone switched off by PreventBoneRotation and forgets them.
    /// </summary>
    public void ResetBoneRotations()
    {
        foreach (var item in nonRotatingBones)
        {
            item.rotation = true;
        }
        nonRotatingBones.Clear();
    }

    /// <summary>
    /// Empties prefix + side, with the side taken as in PreventBoneRotation, and remembers the old
    /// attachment for reveal.
    /// </summary>
    public void HideBodyPartPerSide(string prefix, GameObject symptom)
    {
        List<string> areaList = symptom.GetComponent<StatusManager>().attachmentSlot.area.Split('-').ToList();
        string side;
        if (areaList.Contains("left") == true)
        {
            side = "left";
        }
        else
        {
            side = "right";
        }
        string slotToHide = prefix + side;

        hiddenBodyParts.Add(slotToHide, skel.FindSlot(slotToHide).Attachment.ToString());
        skel.SetAttachment(slotToHide, "empty");
    }

    /// <summary>
    /// Slot name is prefix + the symptom's full area string.
    /// </summary>
    public void HideAttachmentBodyPart(string prefix, GameObject symptom)
    {
        string slotToHide = prefix + symptom.GetComponent<StatusManager>().attachmentSlot.area;

        hiddenBodyParts.Add(slotToHide, skel.FindSlot(slotToHide).Attachment.ToString());
        skel.SetAttachment(slotToHide, "empty");
    }

    public void HideBodyPart(string slotToHide)
    {
        hiddenBodyParts.Add(slotToHide, skel.FindSlot(slotToHide).Attachment.ToString());
        skel.SetAttachment(slotToHide, "empty");
    }

    private void HideMultipleBodyParts(List<string> slotsToHide)
    {
        foreach (var item in slotsToHide)
        {
            HideBodyPart(item);
        }
    }

    /// <summary>
    /// The slot must have been hidden first; the dictionary indexer throws for an unknown key.
    /// </summary>
    private void RevealBodyPart(string slotToReveal)
    {        
        skel.SetAttachment(slotToReveal, hiddenBodyParts[slotToReveal]);
        hiddenBodyParts.Remove(slotToReveal);
    }

    private void RevealMultipleBodyParts(List<string> slotsToReveal)
    {
        foreach (var item in slotsToReveal)
        {
            RevealBodyPart(item);
        }
    }

    //This change the patients animation to make area-based symptoms make more sense. For example, if patient has itching symptom, they will cover the affected area.
    public void AreaBasedPatientAnimation(GameObject symptom, string stringBefore, string stringAfter, int track, bool isLooping, bool isStarting)
    {
        // Starting adds the symptom only once and plays stringBefore + area + stringAfter on track
        // base + active count. Stopping plays the closing animation on the stored track and frees
        // it. Example: base 20 with one symptom already active uses track 21.
        if (isStarting == true)
        {
            if (areaBasedAnimationList.ContainsKey(symptom) == false)
            {
                areaBasedAnimationList.Add(symptom, track + areaBasedAnimationCount);
                patientAnimation.SetAnimation(track + areaBasedAnimationCount, stringBefore + symptom.GetComponent<StatusManager>().attachmentSlot.area + stringAfter, isLooping, 0f);
                areaBasedAnimationCount = areaBasedAnimationCount + 1;
            }
        }

        else
        {
            int trackToGo;
            // TryGetValue yields track 0 for a symptom that was never started.
            areaBasedAnimationList.TryGetValue(symptom, out trackToGo);
            patientAnimation.SetAnimation(trackToGo, stringBefore + symptom.GetComponent<StatusManager>().attachmentSlot.area + stringAfter, isLooping, 0f);
            areaBasedAnimationList.Remove(symptom);
            areaBasedAnimationCount = areaBasedAnimationCount - 1;
        }
    }

    /// <summary>
    /// Deactivates after three end-of-frame waits. It is used after setting a tint animation on an
    /// object that was activated only for that.
    /// </summary>
    IEnumerator DelayedGameObjectDeactivation(GameObject go)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        go.SetActive(false);
    }

    /// <summary>
    /// God mode is on while the curtain is drawn. Nudity flips 0.6 s in, and the old god-mode value
    /// returns 0.8 s later.
    /// </summary>
    public IEnumerator CurtainRoutine()
    {
        bool godModeOld = healthManager.godMode;
        healthManager.godMode = true;
        curtainSkel.gameObject.SetActive(true);
        curtainSkel.state.SetAnimation(0, "idle", false);
        MasterAudio.PlaySound("curtain-slides");
        yield return new WaitForSeconds(0.6f);
        ToggleNudity();
        if (isNude == true)
        {
            if (OnPatientStateChange != null)
            {
                OnPatientStateChange("undressed");
            }
        }
        else
        {
            if (OnPatientStateChange != null)
            {
                OnPatientStateChange("dressed");
            }

            // When the patient dresses, symptoms on arm or torso areas move their rendered parts
            // to layer 8.
            foreach (var item in blockManager.spawnedSymptoms)
            {
                if (item != null)
                {
                    string area = string.Empty;
                    if (item.transform.parent != null && item.GetComponent<StatusManager>().attachmentSlot != null)
                    {
                        area = item.GetComponent<StatusManager>().attachmentSlot.area;
                    }
                    if (area.Contains("arm") || area.Contains("torso"))
                    {
                        foreach (var bPart in item.GetComponent<RenderedParts>().gameObjects)
                        {
                            if (bPart != null)
                            {
                                bPart.layer = 8;
                            }
                        }
                    }
                }
            }
        }

        yield return new WaitForSeconds(0.8f);
        healthManager.godMode = godModeOld;
        StartCoroutine(DelayedGameObjectDeactivation(curtainSkel.gameObject));
    }

    /// <summary>
    /// Swaps alpha between the five clothed and five nude slots, then reapplies decal visibility
    /// for the new state.
    /// </summary>
    private void ToggleNudity()
    {
        if (isNude == false)
        {
            isNude = true;
            skel.FindSlot("clothed-arm-lower-left").A = 0;
            skel.FindSlot("clothed-arm-lower-right").A = 0;
            skel.FindSlot("clothed-arm-upper-left").A = 0;
            skel.FindSlot("clothed-arm-upper-right").A = 0;
            skel.FindSlot("clothed-torso").A = 0;
            skel.FindSlot("nude-arm-lower-left").A = 1;
            skel.FindSlot("nude-arm-lower-right").A = 1;
            skel.FindSlot("nude-arm-upper-left").A = 1;
            skel.FindSlot("nude-arm-upper-right").A = 1;
            skel.FindSlot("nude-torso").A = 1;
        }
        else
        {
            isNude = false;
            skel.FindSlot("clothed-arm-lower-left").A = 1;
            skel.FindSlot("clothed-arm-lower-right").A = 1;
            skel.FindSlot("clothed-arm-upper-left").A = 1;
            skel.FindSlot("clothed-arm-upper-right").A = 1;
            skel.FindSlot("clothed-torso").A = 1;
            skel.FindSlot("nude-arm-lower-left").A = 0;
            skel.FindSlot("nude-arm-lower-right").A = 0;
            skel.FindSlot("nude-arm-upper-left").A = 0;
            skel.FindSlot("nude-arm-upper-right").A = 0;
            skel.FindSlot("nude-torso").A = 0;
        }

        for (int i = 0; i < patientDecals.Count; i++)
        {
            DecalNudeSync(i);
        }
    }

    /// <summary>
    /// Releases the bell wait in NextPatientRoutine.
    /// </summary>
    public void BellRung()
    {
        waitingForBell = false;
        SteamAchievements.instance.SetAchievement("RING_THE_BELL");
    }

    /// <summary>
    /// Act restyling runs when the drape animation reaches its "load-act" event rather than at the
    /// start of ChangeAct.
    /// </summary>
    private void DrapeAnimationEventListener(Spine.TrackEntry trackEntry, Spine.Event e)
    {
        if (e.ToString() == "load-act")
        {
            LoadAct();
        }
    }

    /// <summary>
    /// Ignored while an act change is running. The drape is tinted with the old act, then the act
    /// number advances and the position resets to 0. Symptoms and persistent objects are removed
    /// 1.95 s later, and isChangingAct clears once the dialogue has finished.
    /// </summary>
    public IEnumerator ChangeAct()
    {
        if (isChangingAct == false)
        {
            drapeSkel.gameObject.SetActive(true);
            drapeSkel.state.SetAnimation(1, "tint-act-" + currentAct, false);
            drapeSkel.state.SetAnimation(0, "idle", false);

            MasterAudio.PlaySound("drape-act-change");
            isChangingAct = true; //to prevent burning sheet to overlap with asch
            currentAct++;
            currentPosition = 0;

            yield return new WaitForSeconds(0.1f);
            SetAmbientAudio(false, 0);
            isCustomAudioPlaying = true;

            yield return new WaitForSeconds(1.95f);
            blockManager.DespawnSymptoms(true);
            savegameSystem.RemoveAllPersistentObjects();
            if (currentAct == 5)
            {
                DialogueManager.instance.AddDialogue("So this is it, Beaktown. Home of the Quacks and their headquarters.", "default", 0.9f, "stein");
                DialogueManager.instance.AddDialogue("Never thought I'd be back so soon.", "default", 0f, "stein");
            }
            yield return new WaitForSeconds(1.0f);

            while (DialogueManager.instance.isDialoguePlaying == true)
            {
                yield return new WaitForEndOfFrame();
            }

            isChangingAct = false;

            StartCoroutine(DelayedGameObjectDeactivation(drapeSkel.gameObject));
        }
    }

    private void LoadAct()
    {
        ChangeCompartmentStyle(currentAct);
        blockManager.LoadActRecipeLists();
    }

    /// <summary>
    /// Plays the table's splat animation on track 12, disables the act-2 collider so it cannot
    /// repeat, and grants the achievement.
    /// </summary>
    public void BugSplat()
    {
        tableSkel.state.SetAnimation(12, "bug-splat", false);
        MasterAudio.PlaySound("berry-pimple-cured");
        a2BugCol.enabled = false;
        SteamAchievements.instance.SetAchievement("SPLAT_BUG");
    }

    /// <summary>
    /// act is one-based. The first four oven renderers, stein, lever, sheet, frame, ledger,
    /// curtains and, before act 4, the mixer take the act's shader values. Each skeleton plays
    /// "tint-act-{act}" on track 5, and the table also queues its act idle.
    /// </summary>
    public void ChangeCompartmentStyle(int act)
    {
        CompartmentStyle compartmentStyle = compartmentStyles[act - 1];

        for (int i = 0; i < ovenRenderers.Count; i++)
        {
            if (i < 4) //Ignore the rest of the oven objects for now, only the 4 glass plate pieces are relevant for shading
            {
                Renderer rend = ovenRenderers[i];
                SetShader(compartmentStyle.ovenShaderSettings, rend);
            }
        }

        foreach (var item in steinRenderers)
        {
            SetShader(compartmentStyle.steinShaderSettings, item);
        }

        SetShader(compartmentStyle.ovenLeverShaderSettings, ovenLeverRenderer);
        SetShader(compartmentStyle.patientSheetShaderSettings, patientSheetRenderer);
        SetShader(compartmentStyle.windowFrameShaderSettings, windowFrameRenderer);
        SetShader(compartmentStyle.ledgerShaderSettings, ledgerRenderer);
        SetShader(compartmentStyle.curtainShaderSettings, curtainRenderer);
        SetShader(compartmentStyle.curtainKordelShaderSettings, curtainKordelRenderer);
        if (currentAct < 4)
        {
            SetShader(compartmentStyle.mixerShaderSettings, mixerRenderer);
        }
        

        backgroundSpriteRenderer.sprite = compartmentStyle.backgroundSprite;
        candleSpriteRenderer.color = compartmentStyle.candleColor;
        patientSheetText.color = compartmentStyle.patientSheetTextColor;

        burnSheetSkel.state.SetAnimation(5, "tint-act-" + act, false);
        ovenSkel.state.SetAnimation(5, "tint-act-" + act, false);
        ovenSkel.state.SetAnimation(6, "idle-act-" + act, true);
        ovenLeverSkel.state.SetAnimation(5, "tint-act-" + act, false);

        // Act 2 shows the table's idle on track 12 and enables a2BugCol; every other act clears
        // that track and disables the collider.
        if(act == 2)
        {
            tableSkel.state.SetAnimation(12, "bug-idle", true);
            a2BugCol.enabled = true;
        }
        else
        {
            a2BugCol.enabled = false;
            tableSkel.state.ClearTrack(12);
        }

        tableSkel.state.SetAnimation(5, "tint-act-" + act, false);
        tableSkel.state.AddAnimation(5, "idle-act-" + act, true, 0.1f);

        ledgerSkel.state.SetAnimation(5, "tint-act-" + act, false);

        patientSheetSkel.state.SetAnimation(5, "tint-act-" + act, false);
        kordelSkel.state.SetAnimation(5, "tint-act-" + act, false);
        // The curtain is briefly activated so it can take the tint, then deactivated again.
        curtainSkel.gameObject.SetActive(true);
        curtainSkel.state.SetAnimation(5, "tint-act-" + act, false);
        StartCoroutine(DelayedGameObjectDeactivation(curtainSkel.gameObject));

        windowFrameSkel.state.SetAnimation(5, "tint-act-" + act, false);
        if (currentAct < 4)
        {
            mixerSkel.state.SetAnimation(5, "tint-act-" + act, false);
        }
        almanachManager.AlmanachTint(act, "tint-act-", false);
    }

    /// <summary>
    /// Lerps the oven, stein, lever and frame from style 4 to style 5 over four seconds. Sheet,
    /// ledger and curtains switch to style 5 at once.
    /// </summary>
    public void ChangeCompartmentStyleBosses()
    {
        CompartmentStyle compartmentStyleA4 = compartmentStyles[4];
        CompartmentStyle compartmentStyleA5 = compartmentStyles[5];

        for (int i = 0; i < ovenRenderers.Count; i++)
        {
            if (i < 4) //Ignore the rest of the oven objects for now, only the 4 glass plate pieces are relevant for shading
            {
                Renderer rend = ovenRenderers[i];
                StartCoroutine(ShaderLerp(rend, compartmentStyleA4.ovenShaderSettings.overlayColor, compartmentStyleA5.ovenShaderSettings.overlayColor,
                    compartmentStyleA4.ovenShaderSettings.hue, compartmentStyleA5.ovenShaderSettings.hue, compartmentStyleA4.ovenShaderSettings.saturation,
                    compartmentStyleA5.ovenShaderSettings.saturation, compartmentStyleA4.ovenShaderSettings.brightness, compartmentStyleA5.ovenShaderSettings.brightness));
            }
        }

        foreach (var item in steinRenderers)
        {
            StartCoroutine(ShaderLerp(item, compartmentStyleA4.steinShaderSettings.overlayColor, compartmentStyleA5.steinShaderSettings.overlayColor,
                compartmentStyleA4.steinShaderSettings.hue, compartmentStyleA5.steinShaderSettings.hue, compartmentStyleA4.steinShaderSettings.saturation,
                compartmentStyleA5.steinShaderSettings.saturation, compartmentStyleA4.steinShaderSettings.brightness, compartmentStyleA5.steinShaderSettings.brightness));
        }

        StartCoroutine(ShaderLerp(ovenLeverRenderer, compartmentStyleA4.ovenLeverShaderSettings.overlayColor, compartmentStyleA5.ovenLeverShaderSettings.overlayColor,
            compartmentStyleA4.ovenLeverShaderSettings.hue, compartmentStyleA5.ovenLeverShaderSettings.hue, compartmentStyleA4.ovenLeverShaderSettings.saturation,
            compartmentStyleA5.ovenLeverShaderSettings.saturation, compartmentStyleA4.ovenLeverShaderSettings.brightness, compartmentStyleA5.ovenLeverShaderSettings.brightness));

        SetShader(compartmentStyleA5.patientSheetShaderSettings, patientSheetRenderer);
        StartCoroutine(ShaderLerp(windowFrameRenderer, compartmentStyleA4.windowFrameShaderSettings.overlayColor, compartmentStyleA5.windowFrameShaderSettings.overlayColor,
            compartmentStyleA4.windowFrameShaderSettings.hue, compartmentStyleA5.windowFrameShaderSettings.hue, compartmentStyleA4.windowFrameShaderSettings.saturation,
            compartmentStyleA5.windowFrameShaderSettings.saturation, compartmentStyleA4.windowFrameShaderSettings.brightness, compartmentStyleA5.windowFrameShaderSettings.brightness));

        SetShader(compartmentStyleA5.ledgerShaderSettings, ledgerRenderer);
        SetShader(compartmentStyleA5.curtainShaderSettings, curtainRenderer);
        SetShader(compartmentStyleA5.curtainKordelShaderSettings, curtainKordelRenderer);

        candleSpriteRenderer.color = compartmentStyleA5.candleColor;
        patientSheetText.color = compartmentStyleA5.patientSheetTextColor;

        tableSkel.state.SetAnimation(5, "tint-act-5-bosses", false);
        ovenSkel.state.SetAnimation(5, "tint-act-5-bosses", false);
        ovenLeverSkel.state.SetAnimation(5, "tint-act-5-bosses", false);
        windowFrameSkel.state.SetAnimation(5, "tint-act-5-bosses", false);
        curtainSkel.gameObject.SetActive(true);
        curtainSkel.state.SetAnimation(5, "tint-act-5-bosses", false);
        StartCoroutine(DelayedGameObjectDeactivation(curtainSkel.gameObject));

        almanachManager.AlmanachTint(5, "tint-act-5-bosses", true);
    }

    /// <summary>
    /// Each call builds a new block, so every property not set here is cleared from the renderer's
    /// block.
    /// </summary>
    private void SetShader(ShaderSettings shaderSettings, Renderer rend)
    {
        MaterialPropertyBlock b = new MaterialPropertyBlock();
        b.SetColor("_OverlayColor", shaderSettings.overlayColor);
        b.SetFloat("_Hue", shaderSettings.hue);
        b.SetFloat("_Saturation", shaderSettings.saturation);
        b.SetFloat("_Brightness", shaderSettings.brightness);

        rend.SetPropertyBlock(b);
    }

    /// <summary>
    /// time rises 0.25 per second, so the lerp takes four seconds and is clamped to land exactly on
    /// the target values.
    /// </summary>
    IEnumerator ShaderLerp(Renderer r, Color originalColor, Color targetColor, float originalHue, float targetHue, float originalSaturation, float targetSaturation,
        float originalBrightness, float targetBrightness)
    {
        float time = 0f;
        while(time < 1)
        {
            time = time + Time.deltaTime * 0.25f;
            if(time >= 1)
            {
                time = 1;
            }

            SetShaderLerp(r, originalColor, targetColor, originalHue, targetHue, originalSaturation, targetSaturation, originalBrightness, targetBrightness, time);
            yield return new WaitForEndOfFrame();
        }
    }

    private void SetShaderLerp(Renderer rend, Color originalColor, Color targetColor, float originalHue, float targetHue, float originalSaturation, float targetSaturation,
        float originalBrightness, float targetBrightness, float time)
    {
        MaterialPropertyBlock b = new MaterialPropertyBlock();
        Color tempColor = Color.Lerp(originalColor, targetColor, time);
        float tempHue = Mathf.Lerp(originalHue, targetHue, time);
        float tempSaturation = Mathf.Lerp(originalSaturation, targetSaturation, time);
        float tempBrightness = Mathf.Lerp(originalBrightness, targetBrightness, time);

        b.SetColor("_OverlayColor", tempColor);
        b.SetFloat("_Hue", tempHue);
        b.SetFloat("_Saturation", tempSaturation);
        b.SetFloat("_Brightness", tempBrightness);

        rend.SetPropertyBlock(b);
    }

    /// <summary>
    /// Stops the previous flicker coroutine so that only one flicker runs at a time.
    /// </summary>
    public void SetSoulFlicker(string effect, bool patientDeath)
    {
        if (soulFlickerRoutine != null)
        {
            StopCoroutine(soulFlickerRoutine);
        }
        soulFlickerRoutine = StartCoroutine(SoulFlickerRoutine(effect, patientDeath));
    }

    public void SetSoulPain(bool onlyResetToBlue)
    {
        if (soulPainRoutine != null)
        {
            StopCoroutine(soulPainRoutine);
        }
        soulPainRoutine = StartCoroutine(SoulPainRoutine(onlyResetToBlue));
    }

    /// <summary>
    /// Applies the soul block once per frame after the coroutines have updated it.
    /// </summary>
    private void LateUpdate()
    {
        if (updateSoulRenderer == true)
        {
            soulRenderer.SetPropertyBlock(soulMBlock);
            updateSoulRenderer = false;
        }
    }

    /// <summary>
    /// Unless it is only resetting, the hue climbs to 0.4 at 3.5 per second (about 0.11 s from 0),
    /// holds for 0.25 s, then returns to the base hue. The base is -0.237 when poison is on and it
    /// is not a reset. The two final loops move the hue to the base from above or from below.
    /// </summary>
    private IEnumerator SoulPainRoutine(bool onlyResetToBlue)
    {

        float hueTarget = 0.4f;
        float hue = soulMBlock.GetFloat("_Hue");
        float hueStart = 0f;
        if (poisonEnabled == true && onlyResetToBlue == false)
        {
            hueStart = -0.237f;
        }

        if (onlyResetToBlue == false)
        {
            while (hue < hueTarget)
            {
                hue = hue + Time.deltaTime * 3.5f;
                if (hue >= hueTarget)
                {
                    hue = hueTarget;
                }
                soulMBlock.SetFloat("_Hue", hue);
                updateSoulRenderer = true;
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForSeconds(0.25f);
        }

        while (hue > hueStart)
        {
            hue = hue - Time.deltaTime * 3.5f;
            if (hue <= hueStart)
            {
                hue = hueStart;
            }
            soulMBlock.SetFloat("_Hue", hue);
            updateSoulRenderer = true;
            yield return new WaitForEndOfFrame();
        }

        while (hue < hueStart)
        {
            hue = hue + Time.deltaTime * 3.5f;
            if (hue >= hueStart)
            {
                hue = hueStart;
            }
            soulMBlock.SetFloat("_Hue", hue);
            updateSoulRenderer = true;
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// "normal" fades alpha up to 1 at one unit per second from its current value and zeroes the
    /// hue unless the patient is poisoned or dying.
    /// </summary>
    private IEnumerator SoulFlickerRoutine(string effect, bool patientDeath)
    {
        if (effect == "normal")
        {
            float alpha = soulMBlock.GetVector("_Color").w;
            Color color = new Color(1f, 1f, 1f, alpha);
            
            if (poisonEnabled == false && patientDeath == false)
            {
                soulMBlock.SetFloat("_Hue", 0f);
            }

            while (alpha < 1f)
            {
                alpha = alpha + Time.deltaTime;
                if (alpha >= 1f)
                {
                    alpha = 1f;
                }

                color = new Color(1f, 1f, 1f, alpha);

                soulMBlock.SetVector("_Color", color);
                updateSoulRenderer = true;
                yield return new WaitForEndOfFrame();
            }
        }
        else if (effect == "danger")
        {
            float alpha = 0f;
            Color color = new Color(1f, 1f, 1f, alpha);

            while (true)
            {
                float timer = 6.0f;
                float alphaTarget = Random.Range(0.1f, 0.2f);
                int round = 1;

                while (round < 8)
                {

                    while (alpha > alphaTarget)
                    {
                        alpha = alpha - Time.deltaTime * timer;
                        if (alpha <= alphaTarget)
                        {
                            alpha = alphaTarget;
                        }

                        color = new Color(1f, 1f, 1f, alpha);

                        soulMBlock.SetVector("_Color", color);

                        updateSoulRenderer = true;
                        yield return new WaitForEndOfFrame();
                    }
                    while (alpha < 1f)
                    {
                        alpha = alpha + Time.deltaTime * timer;
                        if (alpha >= 1f)
                        {
                            alpha = 1f;
                        }

                        color = new Color(1f, 1f, 1f, alpha);

                        soulMBlock.SetVector("_Color", color);
                        updateSoulRenderer = true;
                        yield return new WaitForEndOfFrame();
                    }

                    if (round == 4)
                    {
                        yield return new WaitForSeconds(Random.Range(1.0f, 4.0f));
                    }

                    round++;
                    timer = Random.Range(3.0f, 8.0f);
                    alphaTarget = Random.Range(0.0f, 0.5f);
                }

                round = 0;
            }
        }
    }

    /// <summary>
    /// Poison sets the candle colour, overlays the patient through patientMBlock and shifts the
    /// soul hue to -0.237, the same base SoulPainRoutine uses. Turning it off restores the act's
    /// candle colour, clears the overlay and sets the soul hue to 1.
    /// </summary>
    public void SetSteinPoisonEffect(bool enablePoison)
    {
        if (enablePoison == true)
        {
            poisonEnabled = true;

            candleSpriteRenderer.color = poisonCandleColor;
            patientMBlock.SetColor("_OverlayColor", poisonPatientColor);
            patientRenderer.SetPropertyBlock(patientMBlock);
            soulMBlock.SetFloat("_Hue", -0.237f);
            soulRenderer.SetPropertyBlock(soulMBlock);

        }
        else
        {
            poisonEnabled = false;

            // Act 5 positions 21 to 25 use the boss style's candle colour.
            if (currentAct == 5 && currentPosition > 20 && currentPosition < 26)
            {
                candleSpriteRenderer.color = compartmentStyles[5].candleColor;
            }
            else
            {
                candleSpriteRenderer.color = compartmentStyles[currentAct - 1].candleColor;
            }
            patientMBlock.SetColor("_OverlayColor", Color.clear);
            patientRenderer.SetPropertyBlock(patientMBlock);
            soulMBlock.SetFloat("_Hue", 1f);
            soulRenderer.SetPropertyBlock(soulMBlock);
        }
    }

    /// <summary>
    /// addToPos 1 looks at the next position. A custom ambient starts only at offset 0 outside game
    /// start. Otherwise the regular act ambient starts only if a custom one was playing, so it is
    /// not restarted. Example: leaving act 3 position 15 with a custom clip playing switches to
    /// "ambient-act-3-lava".
    /// </summary>
    private void SetAmbientAudio(bool gameStart, int addToPos)
    {
        // Beyond act 5 position 25 no ambient is chosen.
        if (currentAct == 5 && currentPosition > 25)
        {
            //No ambient audio after act 5 pos 25, game has ended
        }
        else
        {
            PatientCustomAudio p = patientCustomAudio.Find(p2 => p2.act == currentAct && p2.pos == currentPosition + addToPos);

            if (addToPos != 1 && p != null && gameStart == false)
            {
                isCustomAudioPlaying = true;

                string lavaString = string.Empty;
                if (currentAct == 3 && currentPosition + addToPos >= 16)
                {
                    lavaString = "-lava";
                }
                else if (currentAct == 5 && currentPosition + addToPos >= 17)
                {
                    lavaString = "-rain";
                }
                queuedPlaylistClip = p.clip;

                MasterAudio.Instance.crossFadeTime = 2f;

                MasterAudio.TriggerPlaylistClip("miniambient-act-" + currentAct + lavaString);
            }
            else if (isCustomAudioPlaying == true)//Play regular Ambient
            {
                MasterAudio.Instance.crossFadeTime = 3.25f;
                isCustomAudioPlaying = false;

                string lavaString = string.Empty;
                if (currentAct == 3 && currentPosition + addToPos >= 16)
                {
                    lavaString = "-lava";
                }

                MasterAudio.TriggerPlaylistClip("ambient-act-" + currentAct + lavaString);
            }

        }

        // Act 5 position 21 always overrides the music: the outro if the last patient survived,
        // the boss theme if they died.
        if (currentAct == 5 && currentPosition + addToPos == 21)
        {
            if (patientWasDead == false)
            {
                MasterAudio.TriggerPlaylistClip("outro-ambient");
            }
            else
            {
                MasterAudio.TriggerPlaylistClip("boss-quacks-act-1");
            }

        }
    }

    /*_______________________________GAME START_______________________________*/

    public void StartGame(float delay)
    {
        StartCoroutine(StartRoutine(delay));
    }

    /// <summary>
    /// Sets up the first patient: music, mixer, act room, window, stein, persistent objects and
    /// game-start ambient. After delay it calls NextPatient.
    /// </summary>
    private IEnumerator StartRoutine(float delay)
    {
        yield return new WaitForEndOfFrame();
        MasterAudio.StopPlaylist();
        MasterAudio.FadePlaylistToVolume(1.0f, 0.4f);
        MixerScript.instance.InitMixer();
        gameState = "game";
        LoadAct();
        windowManager.InitWindow(currentAct, currentPosition);
        healthManager.SteinInit();

        savegameSystem.SpawnPersistentObjects();

        SetAmbientAudio(true, 0);
        yield return new WaitForSeconds(delay);
        NextPatient();
    }

    public void RestartGame()
    {
        StartCoroutine(RestartGameRoutine());
    }

    /// <summary>
    /// Fades the screen pink and holds NextPatientRoutine through waitingForDeathReset while
    /// symptoms and persistent objects are reset. NextPatient is started under the fade and resumes
    /// only when the flag clears at the end. The first death gets a fixed line; later deaths use
    /// triggered dialogue.
    /// </summary>
    private IEnumerator RestartGameRoutine()
    {
        pinkOverlay.FadeIn(2, 0);
        waitingForDeathReset = true;
        yield return new WaitForSeconds(1f);

        if(steinDeadPatientSkip == true)
        {
            currentPosition++;
            steinDeadPatientSkip = false;
        }

        MixerScript.instance.SetupMixerLights();
        blockManager.DespawnSymptoms(true);
        WunderTool.instance.WundertoolSwitch("hand", 0);
        WunderTool.instance.ResetLupeCamera();
        yield return new WaitForEndOfFrame();
        savegameSystem.SpawnPersistentObjects();
        yield return new WaitForEndOfFrame();
        PoisonManager.instance.StopPoison();
        OvenManager.instance.ResetTempAsh();
        OverlayManager.instance.ResetLedger();
        NextPatient();
        yield return new WaitForSeconds(2f);

        if (savegameSystem.persistentTriggers.Find(t => t.triggerID == "patient-has-died-once").triggerBool == false)
        {
            savegameSystem.persistentTriggers.Find(t => t.triggerID == "patient-has-died-once").triggerBool = true;
            DialogueManager.instance.AddDialogue("Let's try this again, shall we?", "default", 1.5f, "stein");
        }
        else
        {
            DialogueManager.instance.AddDialogueTriggered("s_patientdeath", 1.5f, "stein");

        }

        pinkOverlay.FadeOut(2, 0);
        yield return new WaitForSeconds(1f);
        waitingForDeathReset = false;

    }

    /*_______________________________SPECIAL EVENTS_______________________________*/

    public void SpecialEvent(string eventName)
    {
        // Dispatches named scripted events; each case runs inside SpecialEventRoutine.
        StartCoroutine(SpecialEventRoutine(eventName));
    }

    private void ResetEventVariables()
    {
        pillDeadlyID = 0;
        monochromitisID = 0;
    }

    /// <summary>
    /// Called by the tween when the panacea reaches the cage, so it then follows cagePoint.
    /// </summary>
    private void PanaceaReachedCage()
    {
        potionPanaceaSkel.transform.SetParent(cagePoint);
    }

    private IEnumerator SpecialEventRoutine(string eventName)
    {
        switch (eventName)
        {
            /*-------------- ACT 1 ---------------*/

            #region Pill Deadly
            case "pill-deadly":
                // Applies -150 wax only once per patient; pillDeadlyID resets in
                // NextPatientRoutine.
                if (pillDeadlyID == 0)
                {
                    yield return new WaitForSeconds(0.01f);
                    pillDeadlyID++;
                    healthManager.ModifyWax(-150f);
                }
                break;
            #endregion

            #region Stein Introduction
            // The stein enters 2 s after the rumble. Ten seconds later its renderers drop 1550 in
            // sort order and move to the back layer.
            case "stein-intro":
                MasterAudio.PlaySound("cs-a1-stein-arrives-rumbling");
                yield return new WaitForSeconds(2.0f);
                steinSkel.state.SetAnimation(100, "enter", false);
                healthManager.steinStatus = HealthManager.SteinStatus.steinDamaged;
                yield return new WaitForSeconds(10.0f);

                steinSkel.state.SetAnimation(0, "idle-healthy-1", false);
                for (int i = 0; i < ovenRenderers.Count; i++)
                {
                    if (i != 0)
                    {
                        ovenRenderers[i].sortingLayerName = "patients-front";
                    }
                }
                foreach (var item in steinRenderers)
                {
                    item.sortingOrder -= 1550;
                    item.sortingLayerName = "patients-back";
                }
                break;
            #endregion

            #region Stein A3 Attack
            case "stein-a3-attack":
                // During the attack the stein draws 5 orders higher on the front layer, and the
                // same 5 is removed afterwards.
                blockManager.StartBreak();
                foreach (var item in steinRenderers)
                {
                    item.sortingLayerName = "patients-front";
                    item.sortingOrder = item.sortingOrder + 5;
                }
                steinSkel.state.SetAnimation(100, "a3-attack", false);
                yield return new WaitForSeconds(1.7f);
                patientAnimation.SetAnimation(1000, "scared", false, 0f);
                yield return new WaitForSeconds(5.3f);
                foreach (var item in steinRenderers)
                {
                    item.sortingOrder = item.sortingOrder - 5;
                    item.sortingLayerName = "patients-back";
                }

                blockManager.StopBreak();
                break;
            #endregion

            #region Stein Order Form Burnable
            case "stein-order-form-burnable":
                // Closes overlays and makes the order form burnable and non-persistent when it
                // exists.
                if (GameObject.Find("order-form(Clone)") != null)
                {
                    GameObject orderForm = GameObject.Find("order-form(Clone)");
                    PlayMakerFSM.BroadcastEvent("overlay-closed");
                    orderForm.GetComponent<StatusManager>().isPersistent = false;
                    orderForm.GetComponent<StatusManager>().MakeBurnable();
                }
                break;
            #endregion

            #region Stein Hides / Unhides
            case "stein-hides":
                steinSkel.state.SetAnimation(100, "hide", false);
                break;
            case "stein-unhides":
                steinSkel.state.SetAnimation(100, "unhide", false);
                break;
            #endregion

            #region Stein Dead Patient Skip
            case "stein-dead-patient-skip":
                // Consumed by RestartGameRoutine, which moves past the current position once.
                steinDeadPatientSkip = true;
                break;
            #endregion

            #region Stein Recipe Cough 1/2
            case "stein-recipe-cough-1":
                blockManager.StartBreak();
                MasterAudio.PlaySound("stein-recipe-cough");
                steinSkel.state.SetAnimation(100, "cough", false);
                break;
            case "stein-recipe-cough-2":
                AlmanachManager.instance.ActivateAlmanach(true);
                blockManager.StartBreak();
                break;
            #endregion

            #region Oven Punch
            case "oven-punch":
                yield return new WaitForSeconds(1.0f);
                MasterAudio.PlaySound("oven-punched");
                break;
            #endregion

            #region Slapper Text
            case "slapper-text-hold":
                DialogueManager.instance.TextLockHold();
                break;
            #endregion

            #region Get Oven Vial
            case "get-oven-vial":
                ovenSkel.state.SetAnimation(0, "vial-open", false);
                break;
            #endregion

            case "set-almanach-acquired":
                savegameSystem.persistentTriggers.Find(t => t.triggerID == "almanach-acquired").triggerBool = true;
                break;

            /*-------------- ACT 2 ---------------*/

            #region A2 Quack
            case "quack-a2-start":
                blockManager.StartBreak();
                steinSkel.state.SetAnimation(100, "hide", false);
                yield return new WaitForSeconds(1.0f);
                blockManager.StopBreak();
                break;
            case "quack-a2-midpoint-1":
                blockManager.StartBreak();
                steinSkel.state.SetAnimation(9, "unhide-angry", false);
                yield return new WaitForSeconds(3f);
                blockManager.StopBreak();
                break;
            case "quack-a2-midpoint-2":
                break;
            #endregion

            /*-------------- ACT 3 ---------------*/

            #region A3  
            #region Panacea
            case "party-drunk-end":
                // Starts the party playlist clip.
                MasterAudio.TriggerPlaylistClip("party");
                break;
            case "lava-half":
                ShakerManager.instance.Shake(1.15f, 2.5f, 9f, 6.5f);
                MasterAudio.PlaySound("cs-a3-magmarises");
                windowManager.windowSkel.state.SetAnimation(2, "act-3-lava-half", false);
                windowManager.windowSkel.state.SetAnimation(1, "act-3-lava-loop", true);
                break;
            case "panacea-mixed":
                // Holds the break until the magma heart object is gone, polling every 0.25 s.
                blockManager.StartBreak();
                while (GameObject.Find("magma-heart(Clone)") != null)
                {
                    yield return new WaitForSeconds(0.25f);
                }
                MixerScript.instance.ActivateMixerButton();
                break;
            case "panacea-steal":
                // A scripted sequence of about 59 s that shows the panacea and the cage, plays the
                // gas and the mixer destruction, and tweens the potion into the cage. It restores
                // the stein sort order and hides potion and cage at the end.
                MasterAudio.TriggerPlaylistClip("miniambient-act-3-panacea");
                blockManager.StartBreak();
                yield return new WaitForSeconds(6f);
                potionPanaceaSkel.gameObject.SetActive(true);
                cageGO.SetActive(true);
                patientAnimation.SetAnimation(100, "panacea-steal", false, 0);
                potionPanaceaSkel.state.SetAnimation(0, "fade-in", false);
                potionPanaceaSkel.state.AddAnimation(0, "idle", true, 0f);
                yield return new WaitForSeconds(6f);

                MasterAudio.PlaySound("cs-a3-panaceatheft-rumble");
                ShakerManager.instance.Shake(2f, 3f, 0.2f, 0.8f);
                windowManager.ChangeAnimTimeScale(0f, 0.8f);
                HealthManager.instance.steinSkel.state.SetAnimation(9, "idle-danger-2", true);
                yield return new WaitForSeconds(2.5f);

                MasterAudio.PlaySound("cs-a3-panaceatheft-gas");
                HealthManager.instance.steinSkel.state.SetAnimation(9, "a3-poison-gas", false);

                foreach (var item in steinRenderers)
                {
                    item.sortingOrder += 5;
                    item.sortingLayerName = "patients-front";
                }


                healthManager.StartQuackGloomFX();
                QuackBGScript.instance.StartVintageFilterControls(0.8f, 0.5f);




                plagueSmoke.gameObject.SetActive(true);
                plagueSmoke.state.SetAnimation(0, "idle", false);
                yield return new WaitForSeconds(1.0f);

                MasterAudio.PlaySound("cs-a3-panaceatheft-ambient");
                yield return new WaitForSeconds(8.0f);

                mixerSkel.state.SetAnimation(100, "destroy", false);
                yield return new WaitForSeconds(1.5f);
                potionPanaceaSkel.transform.SetParent(null);
                potionPanaceaSkel.gameObject.GetComponent<Renderer>().sortingOrder = 49;
                potionPanaceaSkel.gameObject.GetComponent<Renderer>().sortingLayerName = "patients-front";
                potionPanaceaSkel.state.SetAnimation(5, "steal", false);
                lt = LeanTween.move(potionPanaceaSkel.gameObject, cagePoint, 3.5f).setEase(LeanTweenType.easeInOutQuad);
                lt.setOnComplete(PanaceaReachedCage);
                MasterAudio.PlaySound("cs-a3-panaceatheft-panacea-hover");
                yield return new WaitForSeconds(2.5f);
                windowManager.ChangeAnimTimeScale(0.6f, 0.8f);

                yield return new WaitForSeconds(1.2f);
                healthManager.StopQuackGloomFX();
                QuackBGScript.instance.bossVintageFilterOn = false;

                yield return new WaitForSeconds(9.0f);
                blockManager.StopBreak();
                yield return new WaitForSeconds(4.0f);



                foreach (var item in steinRenderers)
                {
                    item.sortingOrder = item.sortingOrder - 5;
                    item.sortingLayerName = "patients-back";
                }

                potionPanaceaSkel.gameObject.SetActive(false);
                cageGO.SetActive(false);
                break;
            #endregion
            case "lava-full":
                // Raises the lava, shakes, and speeds up then slows down the window animation. The
                // mixer is switched off for good, and the window time scale settles at 0.6 after
                // 30 s.
                blockManager.StartBreak();
                windowManager.windowSkel.state.SetAnimation(5, "act-3-lava-full", false);
                windowManager.ChangeAnimTimeScale(15f, 1.5f);
                yield return new WaitForSeconds(0.5f);

                HealthManager.instance.steinSkel.state.SetAnimation(9, "idle-danger-3", false);
                HealthManager.instance.steinSkel.state.AddAnimation(9, "idle-danger-4", true, 0f);
                ShakerManager.instance.Shake(1.5f, 3f, 13f, 5.8f);
                MasterAudio.PlaySound("cs-a3a4-magmaocean-train-accelerates");
                yield return new WaitForSeconds(4.3f);
                blockManager.StopBreak();
                MasterAudio.FadePlaylistToVolume(0.0f, 0.6f);
                yield return new WaitForSeconds(3.2f);
                ShakerManager.instance.Shake(2f, 5f, 3f, 4f);
                yield return new WaitForSeconds(0.1f);

                windowManager.ChangeAnimTimeScale(1f, 4.25f);
                yield return new WaitForSeconds(5.9f);
                MasterAudio.TriggerPlaylistClip("miniambient-act-4-panacea");
                MasterAudio.FadePlaylistToVolume(1.0f, 0.6f);
                MenuSystem.instance.SetAudioVolume(MenuSystem.instance.masterVolume);
                yield return new WaitForSeconds(4.0f);




                plagueSmoke.gameObject.SetActive(false);

                mixerSkel.gameObject.SetActive(false);
                yield return new WaitForSeconds(30f);
                windowManager.ChangeAnimTimeScale(0.6f, 0.25f);
                break;

            case "monochromitis":
                // A local block separate from the patientMBlock field. Saturation steps to 0,
                // 0.22, 0.55 and 1 on the first four calls per patient; later calls set only the
                // hue.
                MaterialPropertyBlock patientMBlock = new MaterialPropertyBlock();
                patientMBlock.SetFloat("_Hue", currentPatientHue);
                switch (monochromitisID)
                {
                    case 0:
                        patientMBlock.SetFloat("_Saturation", 0f);
                        break;
                    case 1:
                        patientMBlock.SetFloat("_Saturation", 0.22f);
                        break;
                    case 2:
                        patientMBlock.SetFloat("_Saturation", 0.55f);
                        break;
                    case 3:
                        patientMBlock.SetFloat("_Saturation", 1f);
                        break;

                }
                patientRenderer.SetPropertyBlock(patientMBlock);
                monochromitisID++;
                break;
            #endregion

            #region Crystal Man
            case "crystal-man-start":
                // Swaps skin and skeleton layers; NextPatientRoutine swaps them back.
                crystalManActive = true;
                CrystalManSwitch();
                break;
            #endregion

            #region Abort Treatment (Traffic-Light Syndrome)
            case "abort-treatment":
                // Skips the glow button and marks unlock group 8 as cured.
                healthManager.skipGlowButton = true;
                blockManager.SetCurrentUnlockGroup(8);
                blockManager.SetUnlockGroupCured();
                burnableCounter = 0;
                break;

            #endregion

            #region Worm Agent
            case "worm-agent-1-attached":
                // Records whether the worm agent went on the patient whose occupation matches.
                if (currentOccupation == "Purse Collector")
                {
                    savegameSystem.ChangePersistentTrigger("worm-agent-1-attached-correctly", true);
                }
                else
                {
                    savegameSystem.ChangePersistentTrigger("worm-agent-1-attached-wrongly", true);
                }
                break;
            case "worm-agent-goodbye-sound":
                yield return new WaitForSeconds(1.8f);
                MasterAudio.PlaySound("worm-agent-goodbye");
                break;
            #endregion

            #region Inspector Letter Worm Agent
            case "activate-inspector-attachment-area":
                // Forces the glow button, makes the worm agent attachable and turns the inspector
                // letter burnable when those objects exist.
                healthManager.forceGlowButton = true;
                if (GameObject.Find("worm-agent-2(Clone)") != null)
                {
                    GameObject wormAgent = GameObject.Find("worm-agent-2(Clone)");
                    wormAgent.GetComponent<PickableObject>().isAttachable = true;
                }
                if (GameObject.Find("inspector-letter(Clone)") != null)
                {
                    GameObject inspectorLetter = GameObject.Find("inspector-letter(Clone)");
                    PlayMakerFSM.BroadcastEvent("overlay-closed");
                    inspectorLetter.GetComponent<StatusManager>().isPersistent = false;
                    inspectorLetter.GetComponent<StatusManager>().MakeBurnable();
                }

                break;
            case "deactivate-inspector-attachment-area":
                if (GameObject.Find("worm-agent-2(Clone)") != null)
                {
                    GameObject wormAgent = GameObject.Find("worm-agent-2(Clone)");
                    wormAgent.GetComponent<PickableObject>().isAttachable = false;
                }
                break;
            #endregion

            #region Shady Peddler Attachment Area
            case "activate-shady-peddler-attachment-area":
                if (GameObject.Find("goldsack(Clone)") != null)
                {
                    GameObject sack = GameObject.Find("goldsack(Clone)");
                    sack.GetComponent<PickableObject>().isAttachable = true;
                }
                break;
            case "deactivate-shady-peddler-attachment-area":
                if (GameObject.Find("goldsack(Clone)") != null)
                {
                    GameObject sack = GameObject.Find("goldsack(Clone)");
                    sack.GetComponent<PickableObject>().isAttachable = false;
                }
                break;
            #endregion

            #region Citadel Transition
            case "citadel-transition":

                break;
            #endregion

            #region Switcheritis Event
            case "switcheritis-start":
                // Runs Switcheritis until "switcheritis-stop" or the next patient clears the flag.
                StartCoroutine(Switcheritis());
                break;
            case "switcheritis-stop":
                switcheritisActive = false;
                break;
            #endregion

            /*-------------- ACT 5 ---------------*/
            #region A5

            #region Ghosthead Event
            case "ghosthead-acquired":
                // Needs the ghosthead clone to exist; Find returning null would throw.
                savegameSystem.ChangePersistentTrigger("ghosthead-acquired", true);
                GhostHead gh = GameObject.Find("ghosthead(Clone)").GetComponent<GhostHead>();
                gh.StartCoroutine(gh.JewelAttached());
                break;
            case "apparition-returns":
                if (savegameSystem.persistentTriggers.Find(t => t.triggerID == "ghosthead-acquired").triggerBool == true)
                {
                    GameObject ghostHead = GameObject.Find("ghosthead(Clone)");
                    ghostHead.GetComponent<PickableObject>().isAttachable = true;
                    blockManager.StartBreak();
                }
                break;
            #endregion

            case "boss-bg-change":
                QuackBGScript.instance.StartQuackBG();
                break;
            case "boss-start":
                ShakerManager.instance.Shake(1.4f, 1.5f, 2.5f, 5f);
                QuackBGScript.instance.StartLastQuackFX();
                // Shows the panacea at the cage origin, in front of patients.
                cageGO.SetActive(true);

                potionPanaceaSkel.gameObject.SetActive(true);
                potionPanaceaSkel.transform.SetParent(cagePoint.transform);
                potionPanaceaSkel.transform.localPosition = Vector3.zero;
                potionPanaceaSkel.gameObject.GetComponent<Renderer>().sortingOrder = 49;
                potionPanaceaSkel.gameObject.GetComponent<Renderer>().sortingLayerName = "patients-front";
                potionPanaceaSkel.state.SetAnimation(0, "make-visible", false);
                potionPanaceaSkel.state.AddAnimation(0, "idle", true, 0f);
                break;


            case "boss-ending-1":

                // A scripted boss ending. It dresses the patient and clears IK, plays the end
                // animations, moves the panacea into the oven and fades to black. Tool input is
                // disabled, and bossDefeated makes EndSequence skip its own fade.
                gameState = "ending";
                //Do boss end sequence
                blockManager.StartBreak();
                MasterAudio.TriggerPlaylistClip("outro-ambient");
                WunderTool.instance.WundertoolSwitch("hand", 0);
                mouthHitboxCollider.enabled = false;
                if (isNude == true)
                {
                    StartCoroutine("CurtainRoutine");
                    yield return new WaitForSeconds(1.2f);
                }

                if (ikManager.didSpawnIKChallenge == true)
                {
                    ikManager.ResetAllHandlers();
                    yield return new WaitForSeconds(0.8f);
                }

                steinSkel.state.SetAnimation(1000, "game-end", false);
                patientAnimation.SetAnimation(100, "game-end", false, 0);
                ovenSkel.state.SetAnimation(1000, "game-end", false);
                yield return new WaitForSeconds(0.66f);
                potionPanaceaSkel.state.SetAnimation(5, "steal", false);
                LeanTween.move(potionPanaceaSkel.gameObject, ovenSnapPoint, 3.5f).setEase(LeanTweenType.easeInOutQuad);
                MasterAudio.PlaySound("cs-a3-panaceatheft-panacea-hover");
                yield return new WaitForSeconds(3.5f);
                potionPanaceaSkel.state.ClearTracks();
                potionPanaceaSkel.state.SetAnimation(5, "fade-out", false);
                yield return new WaitForSeconds(11f);
                blackOverlay.FadeIn(1.0f, 0f);
                yield return new WaitForSeconds(2f);
                WunderTool.instance.wundertoolSkel.gameObject.GetComponent<Renderer>().enabled = false;
                WunderTool.instance.allowClicking = false;
                WunderTool.instance.allowCursorMove = false;
                bossDefeated = true;

                blockManager.StopBreak();
                break;

            case "boss-ending-2":

                break;

            case "end-sequence-1":
                blockManager.StartBreak();
                StartCoroutine(EndSequence());
                break;

            case "epilogue-start":
                // Starts the epilogue loop once and fills the position pools.
                if (epilogueLoopActive == false)
                {
                    epilogueLoopActive = true;
                    RefillEpiloguePositions();
                }
                break;

            case "epilogue-p-entered":
                // Orders 1 to 3 items; Random.Range(1, 4) excludes 4. The phrase is singular for
                // one and plural otherwise. The break holds until OneBunFed has counted enough.
                blockManager.StartBreak();
                ovenManager.TryActivateEpilogueLever();
                bunsFed = 0;
                bunsWanted = Random.Range(1, 4);

                string pastry = string.Empty;
                if(bunsWanted == 1)
                {
                    List<string> pastryAlt = new List<string> { "delicious bun", "tasty delight", "freshly baked pastry", "sweet doughbread", "crisp bakey thing" };
                    pastryAlt.Shuffle();
                    pastry = pastryAlt[0];
                }
                else
                {
                    List<string> pastryAlt = new List<string> { "delicious buns", "tasty delights", "freshly baked pastries", "sweet doughbreads", "crisp bakey things" };
                    pastryAlt.Shuffle();
                    pastry = pastryAlt[0];
                }
                DialogueManager.instance.AddDialogue("I want <font=\"Forje-Bold SDF\">" + bunsWanted.ToString() + "</font> " + pastry + ", please!", "default", 0f, "patient");
                if(savegameSystem.persistentTriggers.Find(t => t.triggerID == "last-birdletter").triggerBool == true)
                {
                    savegameSystem.persistentTriggers.Find(t => t.triggerID == "last-birdletter").triggerBool = false;
                }

                bunFeedingReady = true;
                break;

            case "epilogue-p-exiting":
                // Chooses stein epilogue dialogue 1 below three loops, 2 for three to nine, and 3
                // from ten.
                patientSheetSkel.state.SetAnimation(0, "up", false);
                bunFeedingReady = false;
                ovenManager.DeactivateEpilogueLever();

                int epilogueType = 1;
                if(epilogueLoopCount >= 3)
                {
                    epilogueType = 2;
                }
                if(epilogueLoopCount >= 10)
                {
                    epilogueType = 3;
                }
                DialogueManager.instance.AddDialogueTriggered("s_epilogue" + epilogueType.ToString(), 0f, "stein");
                break;
            #endregion

            default:
                break;
        }
    }

    /// <summary>
    /// Counts a delivered item, updates the oven lever and the achievement stat, and ends the break
    /// once the order is met.
    /// </summary>
    public void OneBunFed()
    {
        ovenManager.bunsSpawned--;
        ovenManager.TryActivateEpilogueLever();
        bunsFed++;
        SteamAchievements.instance.IncrementStat("COL_BUNS", 1, 50);
        if (bunsFed >= bunsWanted)
        {
            blockManager.StopBreak();
        }
    }

    /// <summary>
    /// If the boss ending has not already faded out, locks the cursor and fades to black first. It
    /// resets the window and waits for TrainSequence to clear waitingForEndSequence. Achievements
    /// follow, with the no-death and no-damage ones only for a run started in act 1, and credits
    /// start 4.5 s later.
    /// </summary>
    private IEnumerator EndSequence()
    {
        gameState = "ending";
        if (bossDefeated == false)
        {
            Cursor.lockState = CursorLockMode.Locked;
            WunderTool.instance.wundertoolSkel.gameObject.GetComponent<Renderer>().enabled = false;
            WunderTool.instance.allowClicking = false;
            WunderTool.instance.allowCursorMove = false;

            blackOverlay.FadeIn(0.5f, 0f);
            yield return new WaitForSeconds(3f);
        }

        windowManager.windowSkel.state.ClearTracks();
        windowManager.windowSkel.skeleton.SetBonesToSetupPose();
        windowManager.windowSkel.skeleton.SetSlotsToSetupPose();

        QuackBGScript.instance.vignette1.enabled = false;
        WindowManager.instance.ChangeAnimTimeScale(1f, 0.8f);

        blackOverlay.FadeOut(2.5f, 0.2f);
        rainParticles.particleSystemRenderer.sortingLayerName = "UI";

        waitingForEndSequence = true;
        TrainSequence.instance.GameEndSequence();

        while (waitingForEndSequence == true)
        {
            yield return new WaitForEndOfFrame();
        }

        SteamAchievements.instance.SetAchievement("ACT_5_FINISHED");
        if(savegameSystem.wasStartedFromAct1 == true && savegameSystem.noDeaths == true)
        {
            SteamAchievements.instance.SetAchievement("ACT_5_FINISHED_NODEATH");
        }
        if (savegameSystem.wasStartedFromAct1 == true && savegameSystem.noDeaths == true && savegameSystem.noDamage == true)
        {
            SteamAchievements.instance.SetAchievement("ACT_5_FINISHED_NODAMAGE");
        }
        Debug.Log("Endgame Debug: noDeaths = " + savegameSystem.noDeaths);
        Debug.Log("Endgame Debug: noDamage = " + savegameSystem.noDamage);
        Debug.Log("Endgame Debug: wasStartedFromAct1 = " + savegameSystem.wasStartedFromAct1);

        yield return new WaitForSeconds(4.5f);
        StartCreditsEnd();
    }

    public void StartCreditsMenu()
    {
        StartCoroutine(CreditsMenuRoutine());
    }

    public void StartCreditsEnd()
    {
        StartCoroutine(CreditsEndRoutine());
    }

    /// <summary>
    /// Fades the menu credits in and waits for any held left mouse button after one second before
    /// fading out and restoring the menu and almanac.
    /// </summary>
    private IEnumerator CreditsMenuRoutine()
    {
        creditsActive = true;
        mainMenuDefault.SetActive(false);
        creditsMenu.SetActive(true);
        AlmanachManager.instance.DeactivateAlmanach();

        foreach (var item in creditsMenuSpriteFaders)
        {
            item.FadeIn(1.8f, 0f);
        }
        bool creditsFadedIn = false;
        yield return new WaitForSeconds(1f);
        creditsFadedIn = true;

        while (creditsFadedIn == true)
        {
            if (Input.GetMouseButton(0))
            {
                creditsFadedIn = false;
            }
            yield return new WaitForEndOfFrame();
        }

        foreach (var item in creditsMenuSpriteFaders)
        {
            item.FadeOut(1.8f, 0f);
        }
        yield return new WaitForSeconds(1f);
        mainMenuDefault.SetActive(true);
        creditsMenu.SetActive(false);

        if (savegameSystem.persistentTriggers.Find(t => t.triggerID == "almanach-acquired").triggerBool == true)
        {
            AlmanachManager.instance.ActivateAlmanach(false);
        }
        creditsActive = false;
    }

    /// <summary>
    /// Marks the game finished and saves. It scrolls the thanks text up at 0.15 per second to y
    /// 1.82, then shows two click-gated credit pages. It then resets the room to act 1 in epilogue
    /// mode, restores tool input and sets the trigger the first epilogue patient consumes.
    /// </summary>
    private IEnumerator CreditsEndRoutine()
    {
        savegameSystem.gameFinishedOnce = true;
        savegameSystem.SaveScrapsSavegame();
        creditsActive = true;
        creditsEnd1.SetActive(true);
        creditsEnd2.SetActive(true);
        epilogueIsActive = true;
        ovenManager.SetupEpilogueLever();

        creditsOverlay.FadeIn(1.5f, 0f);
        foreach (var item in creditsEndSpriteFaders1)
        {
            item.FadeIn(1f, 0f);
        }

        while (thanksRect.localPosition.y < 1.82f)
        {
            thanksRect.localPosition = new Vector3(thanksRect.localPosition.x, thanksRect.localPosition.y + Time.deltaTime * 0.15f, thanksRect.localPosition.z);
            if(thanksRect.localPosition.y > 1.82f)
            {
                thanksRect.localPosition = new Vector3(thanksRect.localPosition.x, 1.82f, thanksRect.localPosition.z);
            }
            yield return new WaitForEndOfFrame();
        }

        bool creditsFadedIn = true;

        while (creditsFadedIn == true)
        {
            if (Input.GetMouseButton(0))
            {
                creditsFadedIn = false;
            }
            yield return new WaitForEndOfFrame();
        }

        cageGO.SetActive(false);

        foreach (var item in creditsEndSpriteFaders1)
        {
            item.FadeOut(1.5f, 0f);
        }
        foreach (var item in creditsEndSpriteFaders2)
        {
            item.FadeIn(1.5f, 1f);
        }

        yield return new WaitForSeconds(1f);
        creditsFadedIn = true;

        while (creditsFadedIn == true)
        {
            if (Input.GetMouseButton(0))
            {
                creditsFadedIn = false;
            }
            yield return new WaitForEndOfFrame();
        }

        foreach (var item in creditsEndSpriteFaders2)
        {
            item.FadeOut(1.5f, 1f);
        }

        creditsOverlay.FadeOut(1.5f, 0f);
        blackOverlay.FadeIn(1.5f, 0f);
        MasterAudio.FadeOutAllOfSound("cs-a5-outro-gold-rain-loop", 0.8f);
        MasterAudio.TriggerPlaylistClip("wd-ambient-act-1");
        yield return new WaitForSeconds(1.5f);
        creditsEnd1.SetActive(false);
        creditsEnd2.SetActive(false);
        yield return new WaitForSeconds(0.5f);

        windowManager.windowSkel.state.ClearTracks();
        windowManager.windowSkel.skeleton.SetBonesToSetupPose();
        windowManager.windowSkel.skeleton.SetSlotsToSetupPose();
        windowManager.InitWindow(1,1);
        yield return new WaitForSeconds(0.5f);
        ChangeCompartmentStyle(1);
        tableSkel.state.SetAnimation(100, "set-room-epilogue", false);
        steinSkel.state.SetAnimation(100, "set-room-epilogue", false);

        TrainSequence.instance.gameObject.SetActive(false);

        ovenSkel.state.SetAnimation(0, "init-no-vial", false);
        ovenSkel.state.SetAnimation(1, "tint-act-1", false);
        QuackBGScript.instance.ResetQuackBG();
        blackOverlay.FadeOut(1.5f, 0f);
        Cursor.lockState = CursorLockMode.None;
        WunderTool.instance.wundertoolSkel.gameObject.GetComponent<Renderer>().enabled = true;
        WunderTool.instance.allowClicking = true;
        WunderTool.instance.allowCursorMove = true;

        savegameSystem.persistentTriggers.Find(t => t.triggerID == "last-birdletter").triggerBool = true;

        windowManager.largeCenteredText.gameObject.GetComponent<TextMeshProUGUI>().text = "Epilogue";
        windowManager.largeCenteredText.FadeInOut(0.45f , 0f, 1.8f);
        creditsActive = false;
        gameState = "game";

        blockManager.StopBreak();
        savegameSystem.RemoveAllPersistentObjects();

        blockManager.DespawnSymptoms(true);

        if(GameObject.Find("ghostjewel(Clone)") != null)
        {
            Destroy(GameObject.Find("ghostjewel(Clone)"));
        }
    }

    /// <summary>
    /// Every 0.1 s, shuffles slotInfoList in place and rerolls its first group. The hue is
    /// re-randomized to between -0.5 and 0.5 after ten 0.1 steps.
    /// </summary>
    private IEnumerator Switcheritis()
    {
        GetSlotInfo();
        switcheritisActive = true;
        float hueChanger = 0f;
        while (switcheritisActive == true)
        {
            slotInfoList.Shuffle();
            EditorShuffleSlot(slotInfoList[0]);
            DarkTonic.MasterAudio.MasterAudio.PlaySound("switcheritis");
            hueChanger = hueChanger + 0.1f;
            if(hueChanger >= 1f)
            {
                EditorPatientHueChange(Random.Range(-0.5f, 0.5f));
                hueChanger = 0f;
            }
            yield return new WaitForSeconds(0.1f);

        }
    }

    /// <summary>
    /// Crystal mode puts skin objects on layer 8 and skeleton objects on 9; normal mode reverses
    /// it.
    /// </summary>
    private void CrystalManSwitch()
    {
        foreach (var item in crystalManSkinObjects)
        {
            if (crystalManActive == true)
            {
                item.layer = 8;
            }
            else
            {
                item.layer = 9;
            }
        }
        foreach (var item in crystalManSkelObjects)
        {
            if (crystalManActive == true)
            {
                item.layer = 9;
            }
            else
            {
                item.layer = 8;
            }
        }
    }

    /// <summary>
    /// Slot names for each ghostly body part; hiding and revealing go through hiddenBodyParts.
    /// </summary>
    private List<string> ghostlyHeadParts = new List<string>{ "head", "skel-head", "eye-left", "eye-right", "brow-left", "brow-right", "mouth", "nose"};
    private List<string> ghostlyTorsoParts = new List<string> { "clothed-torso", "skel-torso", "nude-torso"};
    private List<string> ghostlyArmUpperLeftParts = new List<string> { "clothed-arm-upper-left", "nude-arm-upper-left", "skel-arm-upper-left"};
    private List<string> ghostlyArmLowerLeftParts = new List<string> { "clothed-arm-lower-left", "nude-arm-lower-left", "skel-arm-lower-left" };
    private List<string> ghostlyHandLeftParts = new List<string> { "nude-hand-left", "skel-hand-left" };
    private List<string> ghostlyArmUpperRightParts = new List<string> { "clothed-arm-upper-right", "nude-arm-upper-right", "skel-arm-upper-right" };
    private List<string> ghostlyArmLowerRightParts = new List<string> { "clothed-arm-lower-right", "nude-arm-lower-right", "skel-arm-lower-right" };
    private List<string> ghostlyHandRightParts = new List<string> { "nude-hand-right", "skel-hand-right" };


    /// <summary>
    /// Any mode other than "hide" reveals, which requires that the part was hidden before. An
    /// unknown target does nothing.
    /// </summary>
    public void GhostlyGlitter(string mode, string target)
    {
        switch (target)
        {
            case "head":
                if (mode == "hide")
                {
                    HideMultipleBodyParts(ghostlyHeadParts);
                }
                else
                {
                    RevealMultipleBodyParts(ghostlyHeadParts);
                }
                break;
            case "torso":
                if (mode == "hide")
                {
                    HideMultipleBodyParts(ghostlyTorsoParts);
                }
                else
                {
                    RevealMultipleBodyParts(ghostlyTorsoParts);
                }
                break;
            case "arm-upper-left":
                if (mode == "hide")
                {
                    HideMultipleBodyParts(ghostlyArmUpperLeftParts);
                }
                else
                {
                    RevealMultipleBodyParts(ghostlyArmUpperLeftParts);
                }
                break;
            case "arm-lower-left":
                if (mode == "hide")
                {
                    HideMultipleBodyParts(ghostlyArmLowerLeftParts);
                }
                else
                {
                    RevealMultipleBodyParts(ghostlyArmLowerLeftParts);
                }
                break;
            case "hand-left":
                if (mode == "hide")
                {
                    HideMultipleBodyParts(ghostlyHandLeftParts);
                }
                else
                {
                    RevealMultipleBodyParts(ghostlyHandLeftParts);
                }
                break;
            case "arm-upper-right":
                if (mode == "hide")
                {
                    HideMultipleBodyParts(ghostlyArmUpperRightParts);
                }
                else
                {
                    RevealMultipleBodyParts(ghostlyArmUpperRightParts);
                }
                break;
            case "arm-lower-right":
                if (mode == "hide")
                {
                    HideMultipleBodyParts(ghostlyArmLowerRightParts);
                }
                else
                {
                    RevealMultipleBodyParts(ghostlyArmLowerRightParts);
                }
                break;
            case "hand-right":
                if (mode == "hide")
                {
                    HideMultipleBodyParts(ghostlyHandRightParts);
                }
                else
                {
                    RevealMultipleBodyParts(ghostlyHandRightParts);
                }
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// Wraps a field as a quoted CSV cell, e.g. abc becomes "abc",.
    /// </summary>
    private string SheetifyString(string s)
    {
        string outputString = '"' + s + '"' + ",";
        return outputString;
    }

    /// <summary>
    /// Builds one row in SetPatient's column order: seven fields, ten decals, all slot attachments,
    /// then all slot tints. It drops the final comma and copies the row to the clipboard through a
    /// TextEditor. Both panels are shown during the build and restored afterwards.
    /// </summary>
    private void CollectPatientInformation()
    {
        nonDecalMenus.SetActive(true);
        decalMenus.SetActive(true);

        TextEditor te = new TextEditor();
        te.text = string.Empty;
        List<string> slotList = new List<string>();

        string editorOutput = string.Empty;
        editorOutput = editorOutput + SheetifyString(firstnameInput.text);
        editorOutput = editorOutput + SheetifyString(lastnameInput.text);
        editorOutput = editorOutput + SheetifyString(occupationInput.text);
        editorOutput = editorOutput + SheetifyString(currentGender);
        editorOutput = editorOutput + SheetifyString(currentRace);
        editorOutput = editorOutput + SheetifyString(currentBodyWidth);
        editorOutput = editorOutput + SheetifyString(currentPatientHue.ToString());

        foreach (var item in patientDecals)
        {
            editorOutput = editorOutput + '"';
            editorOutput = editorOutput + item.spriteRenderer.sprite.name + '_';
            editorOutput = editorOutput + item.parent.name + '_';
            editorOutput = editorOutput + item.decalTransform.localPosition.x.ToString() + '_';
            editorOutput = editorOutput + item.decalTransform.localPosition.y.ToString() + '_';
            editorOutput = editorOutput + item.decalTransform.localScale.x.ToString() + '_';
            editorOutput = editorOutput + item.decalTransform.localScale.y.ToString() + '_';
            editorOutput = editorOutput + item.decalTransform.localEulerAngles.z.ToString() + '_';
            editorOutput = editorOutput + Convert.ToString(item.isNudeDecal) + '_';
            editorOutput = editorOutput + item.spriteRenderer.color.r.ToString() + '_';
            editorOutput = editorOutput + item.spriteRenderer.color.g.ToString() + '_';
            editorOutput = editorOutput + item.spriteRenderer.color.b.ToString() + '_';
            editorOutput = editorOutput + item.spriteRenderer.color.a.ToString();
            editorOutput = editorOutput + '"' + ",";
        }
        

        List<string> skelTintList = new List<string>();
        foreach (var s in skel.Slots)
        {
            slotList.Add(s.Attachment.Name);

            string a = s.R.ToString() + "_" + s.G.ToString() + "_" + s.B.ToString() + "_" + s.A.ToString();
            skelTintList.Add(a);
        }

        foreach (var item in slotList)
        {
            editorOutput = editorOutput + SheetifyString(item);
        }
        foreach (var item in skelTintList)
        {
            editorOutput = editorOutput + SheetifyString(item);
        }

        editorOutput = editorOutput.Remove(editorOutput.Length - 1); //excludes comma at end of string

        te.text = editorOutput;
        te.SelectAll();
        te.Copy();

        nonDecalMenus.SetActive(!decalMenusEnabled);
        decalMenus.SetActive(decalMenusEnabled);
    }

    /*_______________________________DATA CLASSES_______________________________*/

    [Serializable]
    public class PatientSkeleton
    {
        /// <summary>
        /// Race key paired with the skeleton asset swapped in for it.
        /// </summary>
        public string race;
        public SkeletonDataAsset skeletonDataAsset;
    }

    /// <summary>
    /// Not read or written in this class.
    /// </summary>
    [Serializable]
    public class AllowedAttachmentsList
    {
        public string slotName;
        public List<string> allowedAttachments = new List<string>();
    }

    /// <summary>
    /// Per-act room look: background, candle and sheet text colours, and shader values for each
    /// furniture renderer.
    /// </summary>
    [Serializable]
    public class CompartmentStyle
    {
        public int act;
        public Sprite backgroundSprite;
        public Color candleColor;
        public Color patientSheetTextColor;
        public ShaderSettings patientSheetShaderSettings;
        public ShaderSettings ovenShaderSettings;
        public ShaderSettings ovenLeverShaderSettings;
        public ShaderSettings windowFrameShaderSettings;
        public ShaderSettings steinShaderSettings;
        public ShaderSettings ledgerShaderSettings;
        public ShaderSettings curtainShaderSettings;
        public ShaderSettings curtainKordelShaderSettings;
        public ShaderSettings mixerShaderSettings;
    }

    /// <summary>
    /// Defaults are neutral: clear overlay, hue 0, saturation 1 and brightness 1.
    /// </summary>
    [Serializable]
    public class ShaderSettings
    {
        public Color overlayColor = Color.clear;
        public float hue;
        public float saturation = 1f;
        public float brightness = 1f;
    }

    /// <summary>
    /// Editor slot group: slot names sharing one choice list, side toggles, the current index (-1
    /// when emptied) and per-race exclusions.
    /// </summary>
    [Serializable]
    public class SlotInfo
    {
        public List<string> slots;
        public UnityEngine.UI.Toggle leftToggle;
        public UnityEngine.UI.Toggle rightToggle;
        [HideInInspector] public bool leftEnabled = true;
        [HideInInspector] public bool rightEnabled = true;
        public int currentSlotIndex;
        public TextMeshProUGUI slotInfoText;
        public TMP_Dropdown colorPicker;
        public string slotID = string.Empty;
        public List<Attachment> attachments = new List<Attachment>();
        public List<ShuffleException> shuffleExceptions = new List<ShuffleException>();
    }

    /// <summary>
    /// Indexes of choices that EditorShuffleSlot never picks for this race.
    /// </summary>
    [Serializable]
    public class ShuffleException
    {
        public string race;
        public List<int> exceptions = new List<int>();
    }

    [Serializable]
    public class AllowedDecals
    {
        public string race;
        public List<string> decalSprites = new List<string>();
    }

    /// <summary>
    /// maxRange is excluded by Random.Range in RandomizeHairDecal.
    /// </summary>
    [Serializable]
    public class HairDecalRange
    {
        public string race;
        public int minRange;
        public int maxRange;
    }

    /// <summary>
    /// opacity mirrors the decal's alpha for the editor slider.
    /// </summary>
    [Serializable]
    public class PatientDecal
    {
        public Transform decalTransform;
        public SpriteRenderer spriteRenderer;
        [HideInInspector] public bool isNudeDecal;
        [HideInInspector] public PatientDecalParent parent;
        [HideInInspector] public float opacity;
    }

    /// <summary>
    /// sortingOrder is the base for decals on this parent. onlyNude marks nude-only decals, and
    /// isOnClothes hides ordinary decals while nude.
    /// </summary>
    [Serializable]
    public class PatientDecalParent
    {
        public string name;
        public Transform transform;
        public int sortingOrder;
        public bool onlyNude;
        public bool isOnClothes; //Some decals are stronger and need to also be covered by clothes (blood streak contained)
    }

    /// <summary>
    /// Act and position where no bell is rung and the almanac stays closed.
    /// </summary>
    [Serializable]
    public class SkipBell
    {
        public int act;
        public int pos;
    }

    /// <summary>
    /// Act and position that get the custom ambient clip.
    /// </summary>
    [Serializable]
    public class PatientCustomAudio
    {
        public int act;
        public int pos;
        public string clip;
    }

    /// <summary>
    /// Positions allowed in the epilogue for one act; the list index plus one is the act.
    /// </summary>
    [Serializable]
    public class AllowedEpiloguePositionList
    {
        public List<int> list = new List<int>();
    }
}
