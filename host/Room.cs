// The compartment: the "system" object with the managers, the camera, the train, the patient with its slots, stein,
// the tool and the room's props, with the inspector values that the menu, the train and the patient loop read.
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Spine.Unity;
using TMPro;
using UnityEngine;

namespace Wunderdoktor.Host
{
    public static partial class Scene
    {
        /// <summary>
        /// One skeleton data asset is built per race, in this order; the first one, "honest",
        /// becomes the patient's starting skeleton.
        /// </summary>
        public static readonly string[] Races = { "honest", "garden", "coal", "anchor", "beak" };
        /// <summary>
        /// Eleven slot names given to every race's skeleton data: the head, five clothed and five
        /// nude body parts.
        /// </summary>
        public static readonly string[] PatientSlots =
        {
            "head", "clothed-arm-upper-left", "clothed-arm-upper-right", "clothed-arm-lower-left", "clothed-arm-lower-right", "clothed-torso",
            "nude-arm-upper-left", "nude-arm-upper-right", "nude-arm-lower-left", "nude-arm-lower-right", "nude-torso",
        };

        /// <summary>
        /// Build calls this right after Prefabs. The later sections fetch their managers from
        /// "system" through Manager&lt;T&gt;, and Story looks up "patient" and "Main Camera" by
        /// name, so all of these must exist once this returns.
        /// </summary>
        static void Room()
        {
            GameObject cam = Obj("Main Camera", 0f, 0f);
            // The tag lets Camera.main find this camera. At z -10 it sits in front of the objects
            // at z 0, and an orthographic size of 5.4 gives a view 10.8 units tall.
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0f, 0f, -10f);
            Add<Camera>(cam, c => c.orthographicSize = 5.4f);
            var mainAU = Add<AspectUtility>(cam);
            Add<EZCameraShake.CameraShaker>(cam);
            Add<ShakerManager>(cam);
            Add<UnityEngine.EventSystems.EventSystem>(Obj("EventSystem"));

            // Kept in the static field because Manager<T> and WireAll read it; UiControl also
            // finds this object by the name "system".
            system = Obj("system");
            var db = Add<DatabaseInit>(system);
            // The patient manager starts at act 1, position 1.
            var patientManager = Add<PatientManager>(system, p => { p.currentAct = 1; p.currentPosition = 1; });
            var blockManager = Add<BlockManager>(system);
            var symptomManager = Add<SymptomManager>(system);
            var health = Add<HealthManager>(system);
            var tool = Add<WunderTool>(system);
            var dialogue = Add<DialogueManager>(system);
            var menu = Add<MenuSystem>(system);
            var savegame = Add<SavegameSystem>(system);
            var oven = Add<OvenManager>(system, o => o.maxAsh = 10);
            var almanach = Add<AlmanachManager>(system);
            var window = Add<WindowManager>(system);
            var quackBG = Add<QuackBGScript>(system);
            var spawner = Add<ObjectSpawner>(system);
            var ik = Add<IKManager>(system);
            var puppet = Add<PuppetManager>(system);
            var edible = Add<EdibleManager>(system);
            var bird = Add<BirdManager>(system);
            var overlay = Add<OverlayManager>(system);
            var patientAnimation = Add<PatientAnimation>(system);
            var poison = Add<PoisonManager>(system);
            var mixer = Add<MixerScript>(system);
            var wax = Add<WaxManager>(system);
            Add<SteamAchievements>(system);
            Add<ScratcherManager>(system);
            Add<AnalyticsMachine>(system);
            Add<SteamManager>(system);
            // Every manager becomes a component of "system". Only the ones wired further down are
            // kept in variables.
            Add<MasterAudio>(system);

            // the train that runs in the menu and brings the player in
            GameObject train = Obj("train");
            // Five hue targets from 0 to 0.4, each with speed 0.1.
            var trainSequence = Add<TrainSequence>(train, t => { t.hueTargets = new List<float> { 0f, 0.1f, 0.2f, 0.3f, 0.4f }; t.hueTargetSpeeds = new List<float> { 0.1f, 0.1f, 0.1f, 0.1f, 0.1f }; });
            // The train's "game-start" animation lasts 4 and fires the "game-start" event at 3.
            Skel(train, Anim("game-start", 4f, "3:game-start"));
            menu.trainSequence = trainSequence;
            menu.mainAU = mainAU;
            // The trail camera is a child of the main camera and has its own Camera component.
            menu.trailAU = Add<AspectUtility>(Obj("trail-camera", 0f, 0f, cam, typeof(Camera)));
            menu.startGameButton = Obj("start-game-button");
            menu.playGameButton = Obj("play-game-button");
            menu.continueButton = Obj("continue-button", 0f, 0f, null, typeof(TextMeshProUGUI));
            menu.startButton = Obj("start-button", 0f, 0f, null, typeof(TextMeshProUGUI));
            // Five start-from buttons, added in order for acts 1 to 5.
            for (int act = 1; act <= 5; act++) menu.startFromButtons.Add(Obj("start-from-act-" + act));

            // the patient, its slots and hitboxes
            GameObject patient = Obj("patient", 0f, -1f);
            // Exit fires "patient-has-exited" at 1.9 of its 2. Death fires "deathswitch" at 0.5
            // and "death-end" at 1.9.
            SkeletonAnimation patientSkel = Skel(patient, Anim("enter", 2f), Anim("exit", 2f, "1.9:patient-has-exited"), Anim("death", 2f, "0.5:deathswitch", "1.9:death-end"));
            patientAnimation.skelAnim = patientSkel;
            // There is one Normal pool, whose entry, exit and death names match the animations
            // just built.
            patientAnimation.animationPools.Add(new PatientAnimation.AnimationPool
            {
                poolMode = PatientAnimation.AnimationMode.Normal, bodyPool = { "idle-body" }, facePool = { "idle-face" },
                blinkingAnimation = "blinking", entryAnimation = "enter", exitAnimation = "exit", customDeathAnimation = "death",
            });
            patientAnimation.deathAnimations.Add("death");
            // Each race's data gets every slot and the same three animations with the same event
            // times, so a change of race still fires the events the patient path waits for.
            foreach (string race in Races)
            {
                var data = ScriptableObject.CreateInstance<SkeletonDataAsset>();
                foreach (string slot in PatientSlots) data.AddSlot(slot, slot, slot, "empty");
                data.AddAnimation("enter", 2f).AddAnimation("exit", 2f, (1.9f, "patient-has-exited")).AddAnimation("death", 2f, (0.5f, "deathswitch"), (1.9f, "death-end"));
                patientManager.patientSkeletons.Add(new PatientManager.PatientSkeleton { race = race, skeletonDataAsset = data });
            }
            patientSkel.skeletonDataAsset = patientManager.patientSkeletons[0].skeletonDataAsset;
            var mouth = Obj("mouth-hitbox", 0f, 2.2f, patient);
            // The mouth hitbox starts with its collider off.
            Circle<Collider2D>(mouth, 0.4f).enabled = false;
            // Head slots sit at x -0.2, 0.2, 0.6 and 1.0 at height 2.6. The torso slots below sit
            // at -0.8, -0.4, 0, 0.4 and 0.8 at height 0.5.
            for (int i = 1; i <= 4; i++) Add<SymptomAttachmentSlot>(Obj("slot-head-" + i, -0.6f + 0.4f * i, 2.6f, patient), s => { s.area = "head"; s.sortingOrder = 100; });
            for (int i = 1; i <= 5; i++) Add<SymptomAttachmentSlot>(Obj("slot-torso-" + i, -1.2f + 0.4f * i, 0.5f, patient), s => { s.area = "torso"; s.sortingOrder = 100; });
            var torso = Obj("decal-parent-torso", 0f, 0.5f, patient);
            patientManager.decalParents.Add(new PatientManager.PatientDecalParent { name = "torso", transform = torso.transform });
            // Ten decals under the torso parent, each registered with its transform and
            // SpriteRenderer.
            for (int i = 0; i < 10; i++)
            {
                GameObject decal = Obj("decal-" + i, 0f, 0f, torso, typeof(SpriteRenderer));
                patientManager.patientDecals.Add(new PatientManager.PatientDecal { decalTransform = decal.transform, spriteRenderer = decal.GetComponent<SpriteRenderer>() });
            }

            // stein, who holds the candle and speaks
            GameObject stein = Obj("stein", -6f, -2f);
            // The health manager and the patient manager share this one skeleton.
            health.steinSkel = patientManager.steinSkel = Skel(stein);
            // Each speaking text gets a typewriter of its own type, "stein" or "patient".
            dialogue.steinText = Text("stein-text", "stein", -6f, 1f);
            dialogue.patientText = Text("patient-text", "patient", 3f, 3f);

            // the room: the bell, the curtain's cord, the glow button, the overlay, the patient sheet
            GameObject bell = Obj("bell", 7f, 3f);
            Circle<Collider2D>(bell, 0.5f);
            // The bell rings only from "active". A "MOUSE DOWN" there enters "rung", which plays
            // the sound and calls BellRung; "make-active" leads into "active".
            patientManager.bellManager = Add<PlayMakerFSM>(bell, f => f.FsmName = "bell")
                .AddState("idle").AddState("active").AddState("rung", _ => { MasterAudio.PlaySound("bell-ring"); PatientManager.instance.BellRung(); })
                .AddTransition("*", "make-active", "active").AddTransition("active", "MOUSE DOWN", "rung");
            GameObject paw = Obj("curtain-paw", 6f, 1f);
            Circle<Collider2D>(paw, 0.5f);
            // Pulling sets kordelState to "activated" and starts CurtainRoutine. "FINISHED" then
            // returns the cord to idle, and "deactivate" also sends it to idle.
            Add<PlayMakerFSM>(paw, f => f.FsmName = "kordel")
                .AddState("idle").AddState("active").AddState("pulled", _ => { SymptomManager.instance.kordelState = "activated"; PatientManager.instance.StartCoroutine("CurtainRoutine"); }, 1f)
                .AddTransition("*", "initKordel", "active").AddTransition("active", "MOUSE DOWN", "pulled").AddTransition("pulled", "FINISHED", "idle")
                .AddTransition("*", "deactivate", "idle");
            GameObject glow = Obj("glow-button", -5f, 0f);
            health.glowButtonColl = Circle<Collider2D>(glow, 0.5f);
            // The Hyperlink points at "system" and its PressGlowButton.
            Add<Hyperlink>(glow, h => { h.target = system; h.methodName = "PressGlowButton"; });
            Add<SpriteFader>(Obj("pink-overlay", 0f, 0f, null, typeof(SpriteRenderer)));
            GameObject sheet = Obj("patient-sheet", 5f, 4f);
            patientManager.patientSheetSkel = Skel(sheet, Anim("down", 1f), Anim("up", 1f));
            Add<SpineAnimationSystem>(sheet);
            // The sheet control uses the patient manager's sheet skeleton and the same text object
            // that is stored on the patient manager.
            Add<PatientSheetControl>(sheet, p => { p.psSkel = patientManager.patientSheetSkel; p.psText = patientManager.patientSheetText = Text("patient-sheet-text", null, 5f, 4f); });

            // the tool in hand, on the Ignore Raycast layer so that clicks go to what is under it
            GameObject wundertool = Obj("wundertool");
            wundertool.layer = 2;
            tool.wundertool = wundertool;
            tool.allowClicking = true;
            tool.wundertoolSkel = Skel(Obj("wundertool-skel", 0f, 0f, wundertool));
            tool.handTip = Obj("hand-tip", 0f, 0f, wundertool);
            tool.handTip.tag = "hand";
            Circle<Collider2D>(tool.handTip, 0.2f);
            tool.leechPositions.Add(new WunderTool.LeechPosition { position = new Vector3(0.2f, 0.3f, 0f) });
            // The magnifier camera starts disabled.
            tool.lupeCamera = Add<Camera>(Obj("lupe-camera"), c => c.enabled = false);
            GameObject needleSystemObject = Obj("needle-system");
            var needleSystem = Add<NeedleSystem>(needleSystemObject);
            needleSystem.needleTip = Obj("needle-tip", 0f, 0f, wundertool);
            needleSystem.needleTip.tag = "needleTip";
            // The needle tip's collider starts off.
            Circle<Collider2D>(needleSystem.needleTip, 0.1f).enabled = false;
            needleSystem.needleTipCollision = Add<NeedleTipCollision>(needleSystem.needleTip);
            GameObject collector = Obj("wax-collector", 0f, 0f, wundertool);
            collector.tag = "waxCollector";
            Circle<Collider2D>(collector, 0.3f);
            // This comes after every child of the tool is created and covers direct children only;
            // deeper children would keep their own layer.
            foreach (Transform part in wundertool.transform) part.gameObject.layer = 2;

            // the data the scene holds: recipes by act (as many as the data has), the window, the persistent triggers, the room styles
            var recipeKeys = new List<string>();
            // The data must be initialised before its keys are read.
            GameDataEditor.GDEDataManager.Init("gde_data");
            GameDataEditor.GDEDataManager.GetAllDataKeysBySchema("recipeLists", ref recipeKeys);
            for (int act = 1; act <= 5; act++)
            {
                var recipes = new BlockManager.ActRecipeList { act = act };
                // Positions are read upward from 1 and stop at the first missing key: keys "2_1",
                // "2_2" and "2_4" give act 2 only "2_1" and "2_2". Story reads these counts for
                // each act's last position.
                for (int pos = 1; recipeKeys.Contains(act + "_" + pos); pos++) recipes.recipeList.Add(act + "_" + pos);
                blockManager.actRecipeLists.Add(recipes);
                // Each act's window starts on "act-N-loop" with a position range of 0 to 30.
                window.windowInits.Add(new WindowManager.WindowInit { act = act, initAnim = "act-" + act + "-loop", positionRange = new AdvancedInspector.RangeInt { min = 0, max = 30 } });
            }
            foreach (string trigger in new[] { "almanach-acquired", "patient-has-died-once", "bg-changed" })
                savegame.persistentTriggers.Add(new SavegameSystem.PersistentTrigger { triggerID = trigger });
            // Six compartment styles for acts 1 to 6. The five epilogue lists are filled per act
            // in Story, indexed by act minus one.
            for (int i = 0; i < 6; i++) patientManager.compartmentStyles.Add(new PatientManager.CompartmentStyle { act = i + 1 });
            for (int i = 0; i < 5; i++) patientManager.allowedEpiloguePositionsOriginal.Add(new PatientManager.AllowedEpiloguePositionList());

            // The assignments inside the array set the IK manager's three targets, and each target
            // gets a 0.5 collider that is turned off.
            foreach (GameObject target in new[] { ik.armLeftTarget = Obj("ik-arm-left"), ik.armRightTarget = Obj("ik-arm-right"), ik.headTarget = Obj("ik-head") }) Circle<Collider2D>(target, 0.5f).enabled = false;
        }

        // The references that no started path needs in a particular form get their blank objects last.
        static void WireAll()
        {
            // This runs last in Build, so fields that earlier sections filled are not null and
            // Wire leaves them alone. Only the named fields stay empty.
            Wire(Manager<PatientManager>(), "allAttachmentSlots");
            foreach (Component c in system.GetComponents<MonoBehaviour>())
                if (!(c is PatientManager)) Wire(c, "pickedObject");
            Wire(Engine.FindInactive("needle-system").GetComponent<NeedleSystem>(), "currentNeedlePoint", "currentNeedlePointManager");
        }

        /// <summary>
        /// A text at (x, y). A typewriter with a delay of 0.03 is added only when a type is given;
        /// the patient sheet passes null and gets plain text.
        /// </summary>
        static TextMeshProUGUI Text(string name, string typewriter, float x, float y)
        {
            GameObject go = Obj(name, x, y);
            var text = Add<TextMeshProUGUI>(go);
            if (typewriter != null) Add<TextTypewriter>(go, t => { t.typeOfText = typewriter; t.defaultDelay = 0.03f; });
            return text;
        }
    }
}
