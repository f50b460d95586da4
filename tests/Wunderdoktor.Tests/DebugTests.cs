/*
 * Exercises the debug-only tools of the host scene: the WUNDERDOKTOR_DEBUG keys, the test machine
 * that takes a pasted row of block cells for each next patient, and the patient editor that copies
 * a patient back out as such a row. It also covers several scene effects: faders, camera shake,
 * letterboxing, the opening fade and the particle examples. Each test begins with Start or
 * StartDebug, which gives a fresh data folder and seeds UnityEngine.Random with 1. The test then
 * drives the scene through Play lines and reads results from component fields or from the host's
 * log in Engine.Lines, through Logged and Count. A row is pasted before NewGameAt, because the
 * patient reached by the bell is the one the row shapes.
 */
using System;
using System.Linq;
using ParticlePlayground;
using PlaygroundSplines;
using Spine.Unity;
using TMPro;
using UnityEngine;
using Wunderdoktor.Host;
using Xunit;
using static Wunderdoktor.Tests.Game;

namespace Wunderdoktor.Tests
{
    /// <summary>
    /// Tests run one after another (Game turns off xunit parallelization), because they share the
    /// host scene, its static state and the process environment variables.
    /// </summary>
    public class DebugTests
    {
        /// <summary>
        /// Cells of a pasted row, each a block name followed by pipe-separated key=value fields;
        /// the tests put symptom and mood cells between Go and Exit.
        /// </summary>
        internal const string Entry = "PatientEntry|spawn=0|unlock=1", Go = "EmptyBlock:GO|spawn=1|unlock=2", Exit = "PatientExit|spawn=2|unlock=4";

        /// <summary>
        /// Builds a wound cell for any slot, so one row can hold several wounds;
        /// Wound("slot-head-4") ends in "|slot=slot-head-4|rot=0/0".
        /// </summary>
        static string Wound(string slot) { return "SpawnSingleSymptom|spawn=1|unlock=3|sym=wound|slot=" + slot + "|rot=0/0"; }

        // A start with the setting WUNDERDOKTOR_DEBUG=1 (the scene reads it while it is built).
        internal static void StartDebug()
        {
            // The finally clears the setting again, so a later plain Start in the same process
            // runs without the debug keys; the first test depends on that.
            Environment.SetEnvironmentVariable("WUNDERDOKTOR_DEBUG", "1");
            try { Start(); }
            finally { Environment.SetEnvironmentVariable("WUNDERDOKTOR_DEBUG", null); }
        }

        // Return opens the test machine, the row is pasted as a spreadsheet copies it, Return runs it.
        internal static void Paste(params string[] cells)
        {
            // Joins the cells into the quoted, comma-separated form "a","b","c", the same command
            // the test machine test writes out by hand; the closing Return runs the row and closes
            // the machine.
            Play("key return", "call test-machine-input Paste \"" + string.Join("\",\"", cells) + "\"", "key return");
        }

        [Fact]
        public void TheDebugKeysWorkOnlyWithTheDebugSetting()
        {
            // Without the debug setting, F2 and F5 do nothing: the time scale stays 1 and the
            // tool's skeleton stays visible.
            Start();
            NewGameAt();
            Play("key f2", "key f5");
            Assert.Equal(1f, Time.timeScale);
            Assert.True(Get<Renderer>("wundertool-skel").enabled);

            // StartDebug restarts the scene; F9 speeds the train's animation tenfold and stops the
            // menu zoom sound, and a second F9 sets it back to 1.
            StartDebug();
            Play("key f9");
            Assert.Equal(10f, Get<SkeletonAnimation>("train").timeScale);
            Assert.True(Logged("[sound] stop-all main-menu-zoom"));
            // M toggles the music between 0 and 0.6; the check reads only the newest log line, so
            // the toggle has to be the last thing logged.
            Play("key f9", "key m");
            Assert.Equal(1f, Get<SkeletonAnimation>("train").timeScale);
            Assert.Equal("[audio] music=0", Engine.Lines[^1]);
            Play("key m");
            Assert.Equal("[audio] music=0.6", Engine.Lines[^1]);

            NewGameAt();
            // F2 slows the game to 0.05 and a second F2 restores 1; F5, F7 and F8 together hide
            // the tool skeleton, the stein text and the patient sheet with its text, and a second
            // press of the three shows them again.
            Play("key f2");
            Assert.Equal(0.05f, Time.timeScale);
            Play("key f2", "key f5", "key f7", "key f8");
            Assert.Equal(1f, Time.timeScale);
            Assert.False(Get<Renderer>("wundertool-skel").enabled);
            Assert.Equal(0f, Get<CanvasRenderer>("stein-text").alpha);
            Assert.False(Get<Renderer>("patient-sheet").enabled);
            Assert.Equal(0f, Get<CanvasRenderer>("patient-sheet-text").alpha);
            Play("key f5", "key f7", "key f8");
            Assert.True(Get<Renderer>("wundertool-skel").enabled);
            Assert.Equal(1f, Get<CanvasRenderer>("patient-text").alpha);
            Assert.True(Get<Renderer>("patient-sheet").enabled);
        }

        [Fact]
        public void TheTestMachineRunsAPastedRowAsEachNextPatient()
        {
            StartDebug();
            BlockManager bm = Get<BlockManager>("system");
            // Return toggles the test machine: two presses leave it closed, and a third opens it.
            Play("key return", "key return");
            Assert.False(bm.testMachineEnabled);
            Play("key return");
            Assert.True(Player.Find("test-machine").activeSelf);
            // The same command Paste builds, with one wound in slot-head-4 instead of the
            // slot-head-2 that SutureFirstWound aims at; the last Return runs the row and hides
            // the machine.
            Play("call test-machine-input Paste \"" + Entry + "\",\"" + Go + "\",\"" + Wound("slot-head-4") + "\",\"" + Exit + "\"", "key return");
            Assert.False(Player.Find("test-machine").activeSelf);

            NewGameAt();
            // The bell's patient follows the pasted row: recipe-id shows x, and slot-head-4 holds
            // a symptom while slot-head-2 stays empty.
            Assert.Equal("x", Get<TextMeshProUGUI>("recipe-id").text);
            Assert.Equal("Grubb", Get<PatientManager>("system").currentLastName);
            Assert.True(Get<SymptomAttachmentSlot>("slot-head-4").occSym);
            Assert.False(Get<SymptomAttachmentSlot>("slot-head-2").occSym);
            // Stitches along y 1.6 from x 0.7 to 1.3, the head-4 wound, with the button held; the
            // patient then leaves (p-exited).
            Play("click glow-button", "wait 3", "mouse 0.7 1.6", "down", "wait 0.2", "mouse 1.0 1.6", "wait 0.2", "mouse 1.3 1.6", "wait 0.2", "up", "wait 8");
            Assert.True(Logged("[fsm] broadcast p-exited"));
            // The next bell brings the same row again: the position stays 1, head-4 is occupied
            // anew and "Patient: 1_1" is logged a second time.
            Play("click bell", "wait 6");
            Assert.Equal(1, Get<PatientManager>("system").currentPosition);
            Assert.True(Get<SymptomAttachmentSlot>("slot-head-4").occSym);
            Assert.Equal(2, Count("Patient: 1_1"));
        }

        [Fact]
        public void ThePatientEditorCopiesItsPatientAsACsvRowToTheClipboard()
        {
            StartDebug();
            NewGameAt();
            PatientManager pm = Get<PatientManager>("system");
            // the table's listener also hears another event and, asked twice, the bell's closing: each is sent once
            var listener = Get<SpinePlayMakerEventListener>("table");
            listener.SpineEventListener(listener.gameObject, "bell-opened");
            listener.SpineCompleteListener(listener.gameObject, "bell-closing");
            listener.SpineCompleteListener(listener.gameObject, "bell-closing");
            // F1 opens the editor, and the Return after it does not open the test machine while
            // the editor is up.
            Play("key f1", "wait 1", "key return");
            Assert.True(Player.Find("patient-editor").activeSelf);
            Assert.False(Player.Find("ash-mask").activeSelf);
            Assert.False(Player.Find("test-machine").activeSelf);
            Assert.True(Logged("[fsm] table/table: bell-closed -> closed"));
            Assert.Equal(1, Count("[fsm] table/table: bell-closed"));
            Assert.Equal(1, Count("[fsm] table/table: bell-closing"));
            // Loads the current patient into the editor; it is the first patient, Grubb.
            Play("call system EditorLoadPatient");
            Assert.Equal("Grubb", pm.currentLastName);

            // Race index 4 becomes beak and the gender female, head_next moves the head slot on,
            // and EditorOutputSave writes the row to the clipboard; after these the nose preview
            // is hidden.
            Play("call system EditorRaceChanged 4", "call system EditorGenderChange female", "call system EditorSlotButtonClicked head_next", "call system EditorOutputSave");
            Assert.False(Player.Find("editor-nose").activeSelf);
            // The clipboard holds the row in Paste's format; trimming the outer quotes and
            // splitting on "," gives the cells.
            string[] cells = TextEditor.clipboard.Trim('"').Split("\",\"");
            // 7 + 10 + 28 + 28 = 71 cells; later indices are written as a base plus that 10, so
            // cells[27] and cells[55] are the ones checked.
            Assert.Equal(7 + 10 + 28 + 28, cells.Length);
            Assert.Equal(Get<TMP_InputField>("editor-firstname").text, cells[0]);
            // cells[3..6] takes indices 3, 4 and 5: the chosen gender, the race and a third cell
            // left at normal.
            Assert.Equal(new[] { "female", "beak", "normal" }, cells[3..6]);
            // The cell after them is one value made of 12 underscore-separated parts.
            Assert.Equal(12, cells[7].Split('_').Length);
            // The race change also swaps the shown skeleton to the beak entry's data.
            Assert.Equal(pm.patientSkeletons.Find(s => s.race == "beak").skeletonDataAsset.GetSkeletonData(true), Get<SkeletonAnimation>("patient").skeleton.Data);
            Assert.Equal("nude-torso-beak-female", cells[17 + 10]);
            Assert.Equal("1_1_1_0", cells[45 + 10]);
            var shuffled = new System.Collections.Generic.List<string>();
            for (int i = 0; i < 8; i++) { Play("call system EditorShuffleSlotByString eyes"); shuffled.Add(Get<TextMeshProUGUI>("editor-eyes").text); }
            // Zip pairs each of the eight labels with the next, giving seven pairs; at least one
            // pair must show two different labels, neither of them 1/3, so the shuffle really
            // moves.
            Assert.Contains(shuffled.Zip(shuffled.Skip(1)), p => p.First != "1/3" && p.Second != "1/3" && p.First != p.Second);

            // A second F1 closes the editor and shows the ash mask again.
            Play("key f1");
            Assert.False(Player.Find("patient-editor").activeSelf);
            Assert.True(Player.Find("ash-mask").activeSelf);
        }

        [Fact]
        public void FadersFadeTheOtherWoundsPointsWhileSuturingAndThePauseMenu()
        {
            StartDebug();
            // Two wounds for the first patient, at slot-head-2 and slot-head-4.
            Paste(Entry, Go, Wound("slot-head-2"), Wound("slot-head-4"), Exit);
            NewGameAt();
            Play("click glow-button", "wait 3");
            // The point slot of the head-4 wound's first needle point, whose alpha is what the
            // fader sets.
            Spine.Slot other = Player.Find("slot-head-4").GetComponentInChildren<NeedlePointManager>().needlePoints[0].pointSkel.skeleton.FindSlot("point");
            // While the head-2 wound is being stitched, the other wound's point is faded to 0;
            // after the release it returns to 1.
            Play("mouse -0.1 1.6", "down", "mouse 0.2 1.6", "wait 0.5");
            Assert.Equal(0f, other.A);
            Play("mouse 0.5 1.6", "wait 0.2", "up", "wait 0.7");
            Assert.Equal(1f, other.A);

            SpriteRenderer menuBackground = Get<SpriteRenderer>("menu-bg");
            // Escape opens the pause menu: its background is partway in after 0.3 s and full after
            // 1.3 s, and a second Escape fades it out to 0.
            Play("key escape", "wait 0.3");
            Assert.InRange(menuBackground.color.a, 0.3f, 0.6f);
            Play("wait 1");
            Assert.Equal(1f, menuBackground.color.a);
            Play("key escape", "wait 1");
            Assert.Equal(0f, menuBackground.color.a);

            // a fade loop tells each end once and waits out its pauses
            SpriteFader overlay = Get<SpriteFader>("black-overlay");
            int faded = 0;
            // The handler is added before the loop starts, so the first end is counted too.
            overlay.OnFaded += e => faded++;
            overlay.FadeInOutLoop(5f, 0.5f, 0.5f);
            Play("wait 1.2");
            Assert.Equal(2, faded);
        }

        [Fact]
        public void TheCameraShakesAtTheStartAndNowAndThenButNotWhileTheNeedleIsInHand()
        {
            Start();
            NewGameAt();
            // A plain start: the opening shake is logged with magnitude 1.2 and roughness 2.5.
            Assert.True(Logged("[shake] magnitude=1.2 roughness=2.5"));
            Play("click glow-button", "wait 1");
            // The shakes so far form the baseline: there is no new one in the next 12 s, but new
            // ones come after the wound is sutured and 15 s have passed.
            int shakes = Count("[shake]");
            Assert.True(shakes >= 3);
            Play("wait 12");
            Assert.Equal(shakes, Count("[shake]"));
            Play(SutureFirstWound);
            Play("wait 15");
            Assert.True(Count("[shake]") > shakes);
        }

        [Fact]
        public void TheCamerasAreLetterboxedToSixteenByNineOnAnyScreen()
        {
            // Worked numbers: at width 1280 a 16:9 picture is 720 high, and 720 / 1024 = 0.703125
            // of the height. Each bar takes (1 − 0.703125) / 2 = 0.1484375, and (1024 − 720) / 2 =
            // 152 pixels is yOffset. The finally sets 1920 x 1080 back for later tests.
            Screen.SetResolution(1280, 1024, true);
            try
            {
                Start();
                foreach (string camera in new[] { "Main Camera", "ui-camera" })
                {
                    Rect rect = Get<Camera>(camera).rect;
                    Assert.Equal((0f, 0.1484375f, 1f, 0.703125f), (rect.x, rect.y, rect.width, rect.height));
                }
                Assert.Equal(152f, AspectUtility.yOffset);
                // Entry 2 sets 1920 x 1080, which is 16:9 already, so the camera fills the height
                // and the offset drops to 0; FindLast reads the newest screen line.
                Play("call system LoadOptionsMenu", "call resolution-dropdown Choose 2", "wait 0.1");
                Assert.Equal("[screen] 1920 x 1080 fullscreen", Engine.Lines.FindLast(l => l.StartsWith("[screen]")));
                Assert.Equal(1f, Get<Camera>("Main Camera").rect.height);
                Assert.Equal(0f, AspectUtility.yOffset);
            }
            finally { Screen.SetResolution(1920, 1080, true); }
        }

        [Fact]
        public void TheStartFadesInFromWhiteSetsTheMasksAndWarmsUpTheFsms()
        {
            Start();
            SpriteRenderer white = Get<SpriteRenderer>("scene-fade");
            // The white overlay stays full for 0.4 s, is partly faded at 0.9 s and is clear by 2.9
            // s.
            Play("wait 0.4");
            Assert.Equal(1f, white.color.a);
            Play("wait 0.5");
            Assert.InRange(white.color.a, 0.05f, 0.9f);
            Play("wait 2");
            Assert.Equal(Color.clear, white.color);
            Assert.Equal(("oven", 12), (Get<SpriteRenderer>("ash-mask").sortingLayerName, Get<SpriteRenderer>("ash-mask").sortingOrder));
            Assert.Equal(39, Get<SpriteRenderer>("splitter-mask").sortingOrder);
            // The bell's FSM is preprocessed twice and the table's once.
            Assert.Equal(2, Count("[fsm] bell/bell: preprocess"));
            Assert.Equal(1, Count("[fsm] table/table: preprocess"));
        }

        [Fact]
        public void AMoodBlockMakesThePatientNervousAndSteinsArrivalSoundsShakesAndRaisesDust()
        {
            StartDebug();
            // A mood cell and an animation cell sit between Go and the wound.
            Paste(Entry, Go, "AnimationMode:nervous|spawn=1|unlock=2", "Animation:S:100:enter:false|spawn=1|unlock=2", Wound("slot-head-2"), Exit);
            NewGameAt();
            Play("wait 3");
            // After 3 s the nervous loop plays, the nervous body and face animations are logged,
            // and Stein arrives with an ambient sound, a 1.5/1.5 shake, the dust emitter on and
            // the landing sound.
            Assert.True(Logged("[sound] nervous-patient-loop"));
            Assert.True(Count("[anim] patient 0 nervous-body") >= 2);
            Assert.True(Logged("[anim] patient 1 nervous-face"));
            Assert.True(Logged("[sound] cs-a1-stein-arrives-ambient"));
            Assert.True(Logged("[shake] magnitude=1.5 roughness=1.5"));
            Assert.True(Get<PlaygroundParticlesC>("stein-arrives-dust").emit);
            Assert.True(Logged("[sound] stein-landing"));

            Play("click glow-button", "wait 3");
            Play(SutureFirstWound);
            Play("wait 8");
            // Once the wound is sutured and 8 s pass, the nervous loop is stopped and the sheet
            // goes up.
            Assert.True(Logged("[sound] stop-all nervous-patient-loop"));
            Assert.True(Logged("[anim] patient-sheet 0 up"));
        }

        [Fact]
        public void TheMosquitosAmbientBuzzStartsWhenItHatches()
        {
            StartDebug();
            Paste(Entry, Go, "SpawnSingleSymptom|spawn=1|unlock=3|sym=mosquito|slot=slot-head-2|rot=0/0", Exit);
            NewGameAt();
            // A mosquito in slot-head-2: its buzz is not logged at the bell, only 2 s after the
            // glow button.
            Assert.False(Logged("[sound] mosquito-buzz"));
            Play("click glow-button", "wait 2");
            Assert.True(Logged("[sound] mosquito-buzz"));
        }

        [Fact]
        public void ThePlaygroundExamplesToggleOnAClickFollowTheSplineAndEmitAfterTheirDelays()
        {
            Start();
            Play("wait 0.4");
            // The first example sequence starts emitting between 0.4 and 0.6 s, the second between
            // 0.6 and 1.6 s.
            Assert.False(Logged("[particles] sequence-1 emit True"));
            Play("wait 0.2");
            Assert.True(Logged("[particles] sequence-1 emit True"));
            Assert.False(Logged("[particles] sequence-2 emit True"));
            Play("wait 1");
            Assert.True(Logged("[particles] sequence-2 emit True"));

            GameObject sparks = Player.Find("click-sparks");
            // After the bell click the click sparks are off; a further press and release turns
            // them on.
            Play("click bell");
            Assert.False(sparks.activeSelf);
            Play("down", "up");
            Assert.True(sparks.activeSelf);

            MoveOverSpline follower = Get<MoveOverSpline>("spline-follower");
            PlaygroundSpline spline = Get<PlaygroundSpline>("spline");
            Play("wait 1");
            Vector3 before = follower.transform.position;
            // The follower stays within 0.05 of the spline point at its own progression at both 1
            // s and 2 s, while moving more than 1 unit in between.
            Assert.True(Vector3.Distance(before, spline.GetPoint(follower.progression)) < 0.05f);
            Play("wait 1");
            Assert.True(Vector3.Distance(follower.transform.position, spline.GetPoint(follower.progression)) < 0.05f);
            Assert.True(Vector3.Distance(before, follower.transform.position) > 1f);
        }
    }
}
