// The scene objects and prefabs for the debug tools, the presentation helpers and the Particle Playground examples.
using System;
using System.Collections.Generic;
using Destructible2D;
using ParticlePlayground;
using PlaygroundSplines;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Wunderdoktor.Host
{
    public static partial class Scene
    {
        /// <summary>
        /// Builds the presentation helpers, stein's arrival, the patient's moods, the table and the
        /// Particle Playground examples every time, then returns early unless the debug setting is
        /// on. Build runs it after every other scene section but before WireAll, so objects made
        /// earlier can be found by name here.
        /// </summary>
        static void Debugging()
        {
            var pm = Manager<PatientManager>();

            // the presentation helpers on their scene objects: the load's white fade, the menu camera, the masks, the FSM warm-up
            Add<SceneFadeInOut>(Obj("scene-fade", 0f, 0f, null, typeof(SpriteRenderer)), f => { f.image = f.GetComponent<SpriteRenderer>(); f.fadeSpeed = 3f; f.fadeOutOnSceneStart = true; });
            // The UI camera is a child of the object found as "Main Camera", so it follows that
            // camera's transform.
            Add<EnforceAspectRatio>(Obj("ui-camera", 0f, 0f, Player.Find("Main Camera"), typeof(Camera)));
            // The mask is made only when no earlier step has set ashMask, so an existing one is
            // kept; it draws on the "oven" sorting layer at order 12.
            if (pm.ashMask == null) pm.ashMask = Add<CustomMaskSortingLayer>(Obj("ash-mask", -7f, -4f, null, typeof(SpriteRenderer)), m => { m.sortingLayerName = "oven"; m.sortingOrder = 12; }).gameObject;
            // The splitter sits at Away (50, 50), out of view; the mask child is then handed the
            // splitter's D2dSorter, which sorts at order 40.
            GameObject splitter = Obj("splitter", Away.x, Away.y, null, typeof(SpriteRenderer), typeof(D2dDestructible));
            Add<SplitterMask>(Obj("splitter-mask", 0f, 0f, splitter, typeof(SpriteRenderer)), m => m.splitter = Add<D2dSorter>(splitter, s => s.SortingOrder = 40));
            // The warm-up list holds the FSMs of the "bell" and "curtain-paw" objects, and the
            // preprocessor on the same object is given that list component.
            var warmUp = Add<FSMToPreprocessList>(Obj("fsm-preprocessor"), l => l.fsmList.AddRange(new[] { Player.Find("bell").GetComponent<PlayMakerFSM>(), Player.Find("curtain-paw").GetComponent<PlayMakerFSM>() }));
            Add<FSMPreprocessor>(warmUp.gameObject, p => p.fsmList.Add(warmUp));

            // stein's arrival: its sounds and the dust it raises
            SkeletonDataAsset steinData = pm.steinSkel.skeletonDataAsset;
            // The "enter" animation is added only if stein's skeleton data has none by that name,
            // so a second run does not add it twice; it lasts 3 s, with the ambient cue at 1 s and
            // "stein-lands" at 2.5 s.
            if (!steinData.GetSkeletonData(true).Animations.Exists(a => a.Name == "enter")) steinData.AddAnimation("enter", 3f, (1f, "cs-a1-stein-arrives-ambient"), (2.5f, "stein-lands"));
            // The sound manager maps the "stein-lands" Spine event to the "stein-landing" sound,
            // so the landing is heard at 2.5 s into "enter".
            Add<SpineEventSoundManager>(pm.steinSkel.gameObject, s => { s.skelAnim = pm.steinSkel; s.eventSounds.Add(new SpineEventSoundManager.EventSound { spineEvent = "stein-lands", sound = "stein-landing" }); });
            // The dust emitter starts with emit off.
            Add<PlaygroundParticlesC>(Obj("stein-arrives-dust", -6f, -3f), p => p.emit = false);

            // the patient's moods: an idle pool for each mode the recipes switch to
            var moods = Manager<PatientAnimation>().animationPools;
            // Every AnimationMode value that has no pool yet gets one whose names come from the
            // lower-cased mode name; a mode named Sad would get "sad-body-1", "sad-body-2" and
            // "sad-face".
            foreach (PatientAnimation.AnimationMode mode in Enum.GetValues(typeof(PatientAnimation.AnimationMode)))
                if (!moods.Exists(p => p.poolMode == mode))
                {
                    string m = mode.ToString().ToLowerInvariant();
                    moods.Add(new PatientAnimation.AnimationPool { poolMode = mode, bodyPool = { m + "-body-1", m + "-body-2" }, facePool = { m + "-face" }, blinkingAnimation = "blinking", entryAnimation = "enter", exitAnimation = "exit", customDeathAnimation = "death" });
                }

            // the table under the bell: its FSM hears the table's "bell-closed" through the Spine-to-PlayMaker listener
            if (pm.tableSkel == null)
            {
                // The table is made only when no skeleton was set; its "bell-closing" animation
                // lasts 0.5 s and fires "bell-closed" at 0.4 s.
                GameObject table = Obj("table", 0f, -4.6f);
                pm.tableSkel = Skel(table, Anim("bell-closing", 0.5f, "0.4:bell-closed"));
                // Unlike most colliders here, this one is not a trigger.
                Circle<Collider2D>(table, 0.3f, false);
                var listener = Add<SpinePlayMakerEventListener>(table);
                // Entering "open" registers the listener for "bell-closed", and that event moves
                // the FSM to "closed", which has no way out.
                Add<PlayMakerFSM>(table, f => f.FsmName = "table").AddState("open", f => listener.SpineEventListener(table, "bell-closed")).AddState("closed")
                    .AddTransition("open", "bell-closed", "closed");
            }

            // Particle Playground's examples: a toggle on click, a follower along a spline, a nested sequence
            GameObject examples = Obj("playground-examples", Away.x, -Away.y);
            // The toggle's target is the sparks object, so each click switches the sparks on or
            // off.
            GameObject sparks = Obj("click-sparks", 0f, 0f, examples, typeof(PlaygroundParticlesC));
            Add<EnableDisableOnClickC>(Obj("click-toggle", 0f, 0f, examples), t => t.go = sparks);
            // The three points form an L: 4 units along x, then 4 units up.
            var spline = Add<PlaygroundSpline>(Obj("spline", 0f, 0f, examples), s => s.points.AddRange(new[] { Vector3.zero, new Vector3(4f, 0f, 0f), new Vector3(4f, 4f, 0f) }));
            var follower = Add<MoveOverSpline>(Obj("spline-follower", 0f, 0f, examples), m => m.spline = spline);
            // With a length of 4, the follower runs the whole spline once every 4 seconds.
            Add<ProgressionClip>(follower.gameObject, c => { c.follower = follower; c.length = 4f; });
            var sequence = Add<NestedParticleSystemSequence>(Obj("nested-sequence", 0f, 0f, examples), n => n.sequences = new SystemSequence[2]);
            // The two child systems start with emit off and are delayed by 0.5 s and 1.5 s (0.5
            // plus the index).
            for (int i = 0; i < 2; i++) sequence.sequences[i] = new SystemSequence { particles = Add<PlaygroundParticlesC>(Obj("sequence-" + (i + 1), 0f, 0f, sequence.gameObject), p => p.emit = false), delay = 0.5f + i };

            // the debug tools, with the setting WUNDERDOKTOR_DEBUG=1
            if (Environment.GetEnvironmentVariable("WUNDERDOKTOR_DEBUG") != "1") return;
            // Reached only when WUNDERDOKTOR_DEBUG is exactly "1"; if it is unset or holds any
            // other value, nothing below is built.
            pm.debugsEnabled = true;
            var menu = Manager<MenuSystem>();
            // The two dialogue texts, the sheet text and both menu buttons each get a
            // CanvasRenderer.
            foreach (GameObject go in new[] { Player.Find("stein-text"), Player.Find("patient-text"), Player.Find("patient-sheet-text"), menu.startGameButton, menu.playGameButton }) Add<CanvasRenderer>(go);
            pm.debugDialogueObjects.AddRange(new[] { Player.Find("stein-text"), Player.Find("patient-text") });
            pm.debugPatientSheetObjects.AddRange(new[] { Player.Find("patient-sheet"), Player.Find("patient-sheet-text") });
            pm.debugMainMenuObjects.AddRange(new[] { menu.startGameButton, menu.playGameButton });

            // the test machine: Return opens it, the row pasted into its input runs as the next patient
            var bm = Manager<BlockManager>();
            // The test machine is built from an input text, with InputFieldText so pasted text
            // lands in it, and act and position dropdowns; it is switched off until opened.
            bm.testMachine = Obj("test-machine");
            bm.testMachineInput = Add<TextMeshProUGUI>(Obj("test-machine-input", 0f, 0f, bm.testMachine));
            Add<InputFieldText>(bm.testMachineInput.gameObject);
            bm.dropdownAct = Add<TMP_Dropdown>(Obj("test-machine-act", 0f, 0f, bm.testMachine));
            bm.dropdownPosition = Add<TMP_Dropdown>(Obj("test-machine-position", 0f, 0f, bm.testMachine));
            bm.testMachine.SetActive(false);
            // The recipe ID text is a root object, not a child of the test machine, so hiding the
            // machine leaves it active.
            bm.recipeIDText = Obj("recipe-id", 0f, 0f, null, typeof(TextMeshProUGUI));

            // the patient editor (F1): 28 slots on each race's skeleton, the slot rows, the decal menus, the name fields
            string[] face = { "eyes", "brows", "nose", "mouth", "beak" };
            // Each of the five face slots gets "empty" plus three numbered variants, for example
            // "nose-1" to "nose-3"; each of the twelve other slots gets only "empty".
            string[] more = { "hand-left", "hand-right", "hat", "beard", "skel-head", "skel-arm-upper-left", "skel-arm-upper-right", "skel-arm-lower-left", "skel-arm-lower-right", "skel-hand-left", "skel-hand-right", "skel-torso" };
            foreach (PatientManager.PatientSkeleton s in pm.patientSkeletons)
            {
                foreach (string slot in face) s.skeletonDataAsset.AddSlot(slot, "empty", slot + "-1", slot + "-2", slot + "-3");
                foreach (string slot in more) s.skeletonDataAsset.AddSlot(slot, "empty");
                // The default skin's nude torso holds both race variants, so race "x" would add
                // "nude-torso-x-male" and "nude-torso-x-female".
                s.skeletonDataAsset.AddSkin("default", ("head", "head-2"), ("clothed-torso", "clothed-torso-2"), ("nude-torso", "nude-torso-" + s.race + "-male"), ("nude-torso", "nude-torso-" + s.race + "-female"));
                // Each race may use the empty decal, its two hair decals and freckles, and its
                // hair decal range is 1 to 3.
                pm.allowedDecals.Add(new PatientManager.AllowedDecals { race = s.race, decalSprites = { "empty", "hair-" + s.race + "-1", "hair-" + s.race + "-2", "freckles" } });
                pm.hairDecalRanges.Add(new PatientManager.HairDecalRange { race = s.race, minRange = 1, maxRange = 3 });
            }
            // Every patient decal already in the list starts out showing the empty sprite.
            foreach (PatientManager.PatientDecal d in pm.patientDecals) d.spriteRenderer.sprite = Resources.Load<Sprite>("patient-decals/empty");
            pm.decalParents.Add(new PatientManager.PatientDecalParent { name = "head", transform = Obj("decal-parent-head", 0f, 2.4f, Player.Find("patient")).transform, sortingOrder = 20 });
            pm.setupWidthModes.AddRange(new[] { "slim", "normal", "fat" });
            // The tints follow the order of the "white", "rose" and "mint" dropdown options, so
            // option 1 picks (1, 0.8, 0.8).
            pm.slotTintList = new List<Color> { Color.white, new Color(1f, 0.8f, 0.8f, 1f), new Color(0.8f, 1f, 0.8f, 1f) };
            pm.activeToggleButtonColor = new Color(1f, 0.9f, 0.4f, 1f);
            GameObject editor = pm.patientEditorMainGO = Obj("patient-editor");
            pm.editorVisibleObjects = Obj("editor-visible", 0f, 0f, editor);
            pm.nonDecalMenus = Obj("editor-menus", 0f, 0f, pm.editorVisibleObjects);
            pm.decalMenus = Obj("editor-decal-menus", 0f, 0f, pm.editorVisibleObjects);
            // These lists are replaced with new ones, so anything set earlier is dropped before
            // the rows fill them.
            pm.slotInfoList = new List<PatientManager.SlotInfo>();
            pm.editorSlotsClothed = new List<GameObject>();
            pm.editorSlotsNude = new List<GameObject>();
            // Nine rows, each with a text and a tint dropdown; by default a row drives only the
            // slot named by its own id.
            foreach (string id in new[] { "head", "eyes", "brows", "nose", "mouth", "beak", "clothed-arms", "clothed-torso", "nude-torso" })
            {
                GameObject row = Obj("editor-" + id, 0f, 0f, pm.nonDecalMenus);
                var info = new PatientManager.SlotInfo { slotID = id, slots = new List<string> { id }, slotInfoText = Add<TextMeshProUGUI>(row), colorPicker = Add<TMP_Dropdown>(Obj("editor-" + id + "-tint", 0f, 0f, row)) };
                info.colorPicker.AddOptions(new List<string> { "white", "rose", "mint" });
                // The "clothed-arms" row drives the two lower arm slots instead, and gets separate
                // left and right toggles.
                if (id == "clothed-arms")
                {
                    info.slots = new List<string> { "clothed-arm-lower-left", "clothed-arm-lower-right" };
                    info.leftToggle = Add<Toggle>(Obj("editor-arms-left", 0f, 0f, row));
                    info.rightToggle = Add<Toggle>(Obj("editor-arms-right", 0f, 0f, row));
                }
                pm.slotInfoList.Add(info);
                // "clothed-arms" and "clothed-torso" go to the clothed list and "nude-torso" to
                // the nude list; the other rows go to neither.
                if (id.StartsWith("clothed")) pm.editorSlotsClothed.Add(row);
                if (id.StartsWith("nude")) pm.editorSlotsNude.Add(row);
            }
            // These are rows made in the loop above, named "editor-" plus their id.
            pm.editorSlotBrows = Player.Find("editor-brows");
            pm.editorSlotNose = Player.Find("editor-nose");
            pm.editorSlotMouth = Player.Find("editor-mouth");
            pm.editorSlotBeak = Player.Find("editor-beak");
            // Ten decal menus are built; each appends one entry to every dropdown and slider list,
            // so index i − 1 in each list belongs to decal i.
            for (int i = 1; i <= 10; i++)
            {
                GameObject decal = Obj("editor-decal-" + i, 0f, 0f, pm.decalMenus);
                pm.decalSpriteDropdowns.Add(Add<TMP_Dropdown>(Obj("sprite", 0f, 0f, decal)));
                pm.decalParentDropdowns.Add(Add<TMP_Dropdown>(Obj("parent", 0f, 0f, decal)));
                pm.decalColorpickers.Add(Add<TMP_Dropdown>(Obj("tint", 0f, 0f, decal), d => d.AddOptions(new List<string> { "white", "rose", "mint" })));
                // Each slider list is paired with its starting value: offsets and rotation start
                // at 0, scales and opacity at 1.
                foreach (var (sliders, value) in new[] { (pm.decalOffsetXSlider, 0f), (pm.decalOffsetYSlider, 0f), (pm.decalScaleXSlider, 1f), (pm.decalScaleYSlider, 1f), (pm.decalRotationSlider, 0f), (pm.decalOpacitySlider, 1f) })
                    sliders.Add(Add<Slider>(Obj("slider", 0f, 0f, decal), s => s.value = value));
            }
            pm.decalMenus.SetActive(false);
            pm.firstnameInput = Add<TMP_InputField>(Obj("editor-firstname", 0f, 0f, pm.nonDecalMenus));
            pm.lastnameInput = Add<TMP_InputField>(Obj("editor-lastname", 0f, 0f, pm.nonDecalMenus));
            pm.occupationInput = Add<TMP_InputField>(Obj("editor-occupation", 0f, 0f, pm.nonDecalMenus));
            pm.hueSlider = Add<Slider>(Obj("editor-hue", 0f, 0f, pm.nonDecalMenus));
            // The race dropdown's options are the entries of Races, in order.
            pm.editorRaceDropdown = Add<TMP_Dropdown>(Obj("editor-race", 0f, 0f, pm.nonDecalMenus), d => d.AddOptions(new List<string>(Races)));
            pm.loadPatientDropdown = Add<TMP_Dropdown>(Obj("editor-load-patient", 0f, 0f, pm.nonDecalMenus));
            pm.editorAnimationDropdown = Add<TMP_Dropdown>(Obj("editor-animation", 0f, 0f, pm.nonDecalMenus));
            // The editor is built switched off, with its decal menus also off inside it.
            editor.SetActive(false);
        }
    }

    // TextMesh Pro's input field's part: the player types or pastes (Ctrl+V) the text into its text component.
    public class InputFieldText : MonoBehaviour
    {
        /// <summary>
        /// Replaces the whole text of the TMP_Text on this object rather than inserting at a
        /// cursor.
        /// </summary>
        public void Paste(string text) { GetComponent<TMP_Text>().text = text; }
    }

    // The animation clip of Particle Playground's spline example: it plays the follower's progression from 0 to 1, looping.
    public class ProgressionClip : MonoBehaviour
    {
        public MoveOverSpline follower;
        public float length;

        /// <summary>
        /// Divides the seconds since load by length and keeps the fraction; with length 4, at 5 s
        /// this gives 1.25 % 1 = 0.25.
        /// </summary>
        void Update() { follower.progression = Time.timeSinceLevelLoad / length % 1f; }
    }
}
