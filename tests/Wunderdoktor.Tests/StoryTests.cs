/*
 * Plays whole stretches of the story and checks them through logged lines and manager state. It
 * covers the treatment and wax, a death and retry, an act change, event blocks, the boss run, the
 * credits and epilogue, and the typing of dialogue. Until steps the game in 0.01-second waits
 * until a condition holds. CureThePatient treats one patient by firing cure events directly, and
 * Type measures how long each count of visible characters stays shown. PM, Health and Blocks look
 * up their manager again on each access, so they stay valid after a restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static Wunderdoktor.Tests.Game;

namespace Wunderdoktor.Tests
{
    public class StoryTests
    {
        static PatientManager PM { get { return Get<PatientManager>("system"); } }
        static HealthManager Health { get { return Get<HealthManager>("system"); } }
        static BlockManager Blocks { get { return Get<BlockManager>("system"); } }

        /// <summary>
        /// Steps at most seconds × 60 waits of 0.01 seconds, so the default 30 gives up to 1800
        /// steps. It fails when done is still false after them.
        /// </summary>
        static void Until(Func<bool> done, float seconds = 30f)
        {
            for (int frame = 0; frame < seconds * 60f && !done(); frame++) Play("wait 0.01");
            Assert.True(done(), "waited in vain");
        }

        // Treats the patient at hand to the end: the glow button when it glows, each symptom of a spawned block cured as its
        // FSM does on its cure event, the curtain pulled when it waits; the entry and the exit walk by themselves.
        static void CureThePatient()
        {
            // The loop stops as soon as act or position changes, or after 300 rounds of
            // half-second waits, 150 seconds of play; it does not assert that the patient left.
            int act = PM.currentAct, position = PM.currentPosition;
            for (int i = 0; i < 300 && PM.currentAct == act && PM.currentPosition == position; i++)
            {
                if (Health.glowButtonWaiting) Play("click glow-button");
                if (Get<SymptomManager>("system").kordelState == "active") Play("click curtain-paw");
                // Both lists are copied with ToList before any cure, so curing cannot change the
                // collections being walked. With no active recipe an empty list is used. Destroyed
                // objects are skipped, and so are objects whose names start with patient-.
                foreach (BlockManager.Block block in Blocks.activeRecipe?.blocks.Where(b => b.isSpawned && !b.isCured).ToList() ?? new List<BlockManager.Block>())
                    foreach (GameObject symptom in block.blockObjects.Where(o => o != null && !o.name.StartsWith("patient-")).ToList())
                        symptom.GetComponent<StatusManager>().SymptomCured();
                Play("wait 0.5");
            }
        }

        [Fact]
        public void TheGlowButtonStartsTheTreatmentTheWaxDecaysAndDamageToZeroKillsThePatient()
        {
            Start();
            // The bell and the glow button are clicked while the patient is still entering. Six
            // seconds later it has entered, the button still waits, and wax is full at 100.
            Play("call system StartNewGamePre 1", "call system StartNewGame", "wait 10", "click bell", "wait 0.5", "click glow-button", "wait 6");
            Assert.Equal("entered", PM.patientStatus);
            Assert.True(Health.glowButtonWaiting);
            Assert.Equal(100f, Health.wax);

            // Ten seconds of treatment bring wax down to about 90. The deadly pill event then sets
            // it to 0 and kills the patient.
            Play("click glow-button", "wait 10");
            Assert.Equal("ready", PM.patientStatus);
            Assert.InRange(Health.wax, 89f, 91f);
            Play("call system SpecialEvent pill-deadly", "wait 0.1");
            Assert.Equal(0f, Health.wax);
            Assert.Equal("dead", PM.patientStatus);
            Assert.True(Logged("[anim] patient 0 death"));
        }

        [Fact]
        public void ADeadPatientComesBackAtTheSamePositionWithTheRecipeReloadedAndSteinSpeaks()
        {
            Start();
            // The patient-death lines are read at the start, so the second death can be matched
            // against any of them.
            List<string> lines = Get<DatabaseInit>("system").allDialogueTriggerValues.Find(d => d.Key == "s_patientdeath").dialogues;
            NewGameAt();
            // After 99 seconds the patient is still ready and dies within the next two seconds. By
            // then only one rung transition of the bell is logged.
            Play("click glow-button", "wait 99");
            BlockManager.Recipe first = Blocks.activeRecipe;
            Assert.Equal("ready", PM.patientStatus);
            Play("wait 2", "click bell");
            Assert.True(Logged("[anim] patient 0 death"));
            Until(() => Logged("[text] stein-text: Let's try this again, shall we?"));
            Assert.Equal(1, Count("[fsm] bell/bell: MOUSE DOWN -> rung"));

            // Ringing the bell brings the same patient back at position 1. Patient: 1_1 is logged
            // a second time, and a new recipe object replaces the first, with block 2 uncured
            // again.
            Play("click bell");
            Until(() => Health.glowButtonWaiting);
            Assert.Equal(1, PM.currentPosition);
            Assert.Equal(2, Count("Patient: 1_1"));
            Assert.NotSame(first, Blocks.activeRecipe);
            Assert.False(Blocks.activeRecipe.blocks[2].isCured);

            // A second death, by the deadly pill, gets one of the patient-death lines in
            // stein-text and raises the death counter to 2.
            Play("click glow-button", "wait 1", "call system SpecialEvent pill-deadly");
            Until(() => lines.Exists(l => Logged("[text] stein-text: " + l)));
            Play("click bell");
            Until(() => Health.glowButtonWaiting);
            Assert.Equal(2, PM.patientDeathCounter);
        }

        [Fact]
        public void CuringTheLastPatientOfAnActShowsItsTitleAndLoadsTheNextActsRoomAndRecipes()
        {
            Start();
            // Index 3 holds the fourth act's recipes, so last is act 4's final position and the
            // cheat start puts the game on that patient.
            int last = Blocks.actRecipeLists[3].recipeList.Count;
            Play("call system CheatPos " + last);
            NewGameAt(4, last);
            // Curing the act's last patient and ringing the bell plays the act 4 ending and shows
            // the Act V title.
            CureThePatient();
            Play("click bell", "wait 1");
            Assert.Equal(1, Count("[fsm] bell/bell: MOUSE DOWN -> rung"));
            Assert.True(Logged("[anim] window 3 act-4-end"));
            Assert.True(Logged("[text] large-centered-text: Act V"));

            // Once the act change ends, act 5 starts at position 1 with its window loop, its
            // patient-sheet tint and recipe 5_1. Its first patient is Featherby.
            Until(() => !PM.isChangingAct);
            Assert.Equal(1, PM.currentPosition);
            Assert.True(Logged("[anim] window 0 act-5-loop loop"));
            Assert.True(Logged("[anim] patient-sheet 5 tint-act-5"));
            Assert.Equal("5_1", Blocks.recipeList[0].recipeID);
            Assert.True(Logged("[text] stein-text: So this is it, Beaktown. Home of the Quacks and their headquarters."));
            Play("wait 2", "click bell", "wait 6");
            Assert.Equal("Featherby", PM.currentLastName);
        }

        [Fact]
        public void EventBlocksHideSteinAndTurnThePatientGreyAndBack()
        {
            Start();
            Play("call system CheatPos 1");
            // The first act 5 patient's event block hides and then shows the stein; the check
            // between the two Until calls proves these happen at separate moments.
            NewGameAt(5);
            Play("click glow-button");
            Until(() => Logged("[anim] stein 100 hide"));
            Assert.False(Logged("[anim] stein 100 unhide"));
            Until(() => Logged("[anim] stein 100 unhide"));

            // The next patient is greyed to a saturation of 0.22 while its colour comes back, and
            // is at 1 again by the time it exits.
            Play("wait 4", "click bell", "wait 6", "click glow-button");
            Until(() => Logged("the colour is coming back"));
            var colour = new MaterialPropertyBlock();
            Player("patient").GetComponent<Renderer>().GetPropertyBlock(colour);
            Assert.Equal(0.22f, colour.GetFloat("_Saturation"));
            Until(() => PM.patientStatus == "exiting");
            Player("patient").GetComponent<Renderer>().GetPropertyBlock(colour);
            Assert.Equal(1f, colour.GetFloat("_Saturation"));
        }

        [Fact]
        public void TheBossesComeWithCometsRainAndTheCagedPanacea()
        {
            Start();
            // Act 5, position 21 begins the boss run: the comets come first with the vignette off,
            // then the rainstorm turns on the vignette, the vintage filter and the rain.
            Play("call system CheatAct 5", "call system CheatPos 21", "call system StartNewGamePre 5", "call system StartNewGame", "wait 10", "click bell");
            QuackBGScript quack = Get<QuackBGScript>("system");
            Until(() => Logged("[anim] window 3 act-5-comets"));
            Assert.False(quack.vignette1.enabled, "dark before the comets");
            Until(() => Logged("[sound] cs-a5-rainstorm"));
            Assert.True(quack.vignette1.enabled && quack.bossVintageFilter.enabled && PM.rainParticles.emit);
            Assert.Equal(0, Count("[anim] stein 10 extend-candle-holder"));
            // The candle holder extends only after the glow button, and only once.
            Until(() => Health.glowButtonWaiting);
            Play("click glow-button", "wait 4");
            Assert.Equal(1, Count("[anim] stein 10 extend-candle-holder"));
            Assert.True(Logged("[anim] window 0 act-5-citadel-loop loop"));

            // At position 22 the cage and the second vignette are on after the patient enters.
            Until(() => PM.currentPosition == 22);
            Play("wait 3", "click bell", "wait 6");
            Assert.True(PM.cageGO.activeSelf && quack.vignette2.enabled);

            // A fresh start at 23 has the first vignette on at once and logs no comet animation.
            Start();
            NewGameAt(5, 23);
            Assert.True(Get<QuackBGScript>("system").vignette1.enabled);
            Assert.False(Logged("act-5-comets"), "comets at 23");
        }

        [Fact]
        public void TheLastBossEndsTheGameInCreditsAndTheEpilogueCountsTheBunsFed()
        {
            Start();
            // After the glow button at act 5, position 25, the credits may take up to 40 seconds
            // to start.
            NewGameAt(5, 25);
            Play("click glow-button");
            Until(() => PM.creditsActive, 40f);
            Assert.True(Logged("[anim] train 100 game-end"));
            Assert.True(PM.creditsEnd1.activeSelf);
            // Two press-and-release rounds of the mouse move the credits on to the epilogue title
            // and hide the first credits screen.
            Play("wait 5", "down", "up", "wait 2", "down", "up", "wait 3");
            Assert.True(Logged("[text] large-centered-text: Epilogue"));
            Assert.True(PM.epilogueIsActive && !PM.creditsEnd1.activeSelf);

            Until(() => PM.currentPosition == 27);
            Play("wait 2", "click bell");
            Until(() => Logged("[text] patient-text: I want"));
            // The character just before the closing font tag of the patient's order is the number
            // of buns, read as the character minus '0'. For an order ending in 3</font> that gives
            // 3: two buns are fed, feeding is still ready after a pause, and the third bun ends
            // it.
            string order = Engine.Lines.Last(l => l.StartsWith("[text] patient-text: I want"));
            int wanted = order[order.IndexOf("</font>") - 1] - '0';
            for (int i = 1; i < wanted; i++) FeedABun();
            Play("wait 3");
            Assert.True(PM.bunFeedingReady);
            FeedABun();
            Assert.False(PM.bunFeedingReady);
            Until(() => PM.patientStatus == "exited");
            Assert.Contains(Get<DatabaseInit>("system").allDialogueTriggerValues.Find(d => d.Key == "s_epilogue1").dialogues, l => Logged("[text] stein-text: " + l));

            // After the exit, the bell brings the epilogue patient back at 27, so 5_27 is logged
            // twice.
            Play("wait 2", "click bell", "wait 6");
            Assert.Equal(27, PM.currentPosition);
            Assert.Equal(2, Count("Patient: 5_27"));
        }

        [Fact]
        public void LinesAreTypedWithPausesAfterPunctuationButNotAfterMr()
        {
            Start();
            Play("call system CheatPos 1");
            NewGameAt(5);
            Assert.Contains(Get<DatabaseInit>("system").allDialogueTriggerValues.Find(d => d.Key == "p_enter_a5").dialogues, l => Logged("[text] patient-text: " + l));
            Play("click glow-button");
            TextMeshProUGUI box = Player("stein-text").GetComponent<TextMeshProUGUI>();
            Until(() => box.text.StartsWith("Psst"));
            // held[i] counts the frames with i + 1 characters shown. Ordinary characters hold 1 to
            // 3 frames, the pauses after punctuation at held[4] and held[12] hold 15 to 19, and
            // the finished line holds 150 to 156 before it clears.
            var held = Type(box);
            Assert.InRange(held[1], 1, 3);
            Assert.InRange(held[4], 15, 19);
            Assert.InRange(held[12], 15, 19);
            Assert.InRange(held[held.Count - 1], 150, 156);

            Until(() => box.text.StartsWith("Mr."));
            held = Type(box);
            // In the Mr. line the period at the third character brings no pause, since held[2] is
            // an ordinary 1 to 3, while held[21] shows a 30 to 34 frame pause.
            Assert.InRange(held[2], 1, 3);
            Assert.InRange(held[21], 30, 34);

            // dialogues aborted while the patient speaks: its dialogue block is done and the next group comes
            Start();
            NewGameAt(1, 2);
            // Aborting every dialogue while the 1_2 patient speaks still completes its dialogue
            // block, so block 3 unlocks.
            Play("click glow-button", "wait 1.2");
            Assert.True(Get<DialogueManager>("system").isDialoguePlaying);
            Play("call system AbortAllDialogues", "wait 3");
            Assert.True(Blocks.activeRecipe.blocks[3].isUnlocked);
        }

        // The oven lever bakes a bun; the hand carries it to the patient's mouth.
        static void FeedABun()
        {
            // The bun is dragged from where it appears to the mouth hitbox. Invariant formatting
            // keeps a dot in the coordinates whatever the current culture is.
            Play("click oven-lever", "wait 1");
            Vector3 bun = Player("bun(Clone)").transform.position, mouth = Player("mouth-hitbox").transform.position;
            Play(FormattableString.Invariant($"mouse {bun.x} {bun.y}"), "down", FormattableString.Invariant($"mouse {mouth.x} {mouth.y}"), "wait 0.2", "up", "wait 1");
        }

        // The frames each count of shown characters stays on, till the line is cleared.
        static List<int> Type(TextMeshProUGUI box)
        {
            // Each 0.01 wait records the current visible count until the text changes, and
            // seen.Max is the full length. Counts that never appeared give 0. For seen 1,1,2,2,2,3
            // the result is 2,3,1.
            var seen = new List<int>();
            for (string line = box.text; box.text == line; Play("wait 0.01")) seen.Add(box.maxVisibleCharacters);
            return Enumerable.Range(1, seen.Max()).Select(n => seen.Count(v => v == n)).ToList();
        }

        static GameObject Player(string name) { return Wunderdoktor.Host.Player.Find(name); }
    }
}
