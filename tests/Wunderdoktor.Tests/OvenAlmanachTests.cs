/*
 * Tests the oven, its ash meter and lever, the almanac of scraps, the item overlays and the mixer,
 * all driven by mouse lines aimed at scene objects. At finds a named object and moves the mouse
 * onto it; Pick presses and releases there, and Burn drags the object to (-8.3, -3) before
 * releasing. Act3, NextPatient and ToTheChimneySweep build state from a plain act 3 start. Bells
 * counts the bell's moves to active in the log, so a count that does not rise shows a patient
 * being held back. The Environment helper sets one variable for the length of a body and then
 * restores it.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static System.FormattableString;
using static Wunderdoktor.Tests.Game;

namespace Wunderdoktor.Tests
{
    public class OvenAlmanachTests
    {
        /// <summary>
        /// Each property looks the component up again, so it follows the scene after a new Start.
        /// </summary>
        static PatientManager PM { get { return Get<PatientManager>("system"); } }
        static OvenManager Oven { get { return Get<OvenManager>("system"); } }
        static AlmanachManager Almanach { get { return Get<AlmanachManager>("system"); } }
        static int Bells { get { return Count("[fsm] bell/bell: make-active -> active"); } }

        static void At(string name)
        {
            // Invariant writes the coordinates with a '.' decimal point whatever the current
            // culture is.
            Vector3 p = Wunderdoktor.Host.Player.Find(name).transform.position;
            Play(Invariant($"mouse {p.x} {p.y}"), "wait 0.2");
        }
        static void Pick(string name) { At(name); Play("down", "up"); }
        /// <summary>
        /// Drags the object to (-8.3, -3) and releases it there; the tests treat that release as
        /// the burn.
        /// </summary>
        static void Burn(string name) { At(name); Play("down", "mouse -8.3 -3", "up"); }
        /// <summary>
        /// Rings the bell, waits for the patient and presses the glow button.
        /// </summary>
        static void NextPatient() { Play("click bell", "wait 6", "click glow-button", "wait 3"); }

        // Act 3 from its start as the menu starts it (no cheat): the stoker brings the quest scrap and the thorn.
        static void Act3() { Play("call system StartNewGamePre 3", "call system StartNewGame", "wait 10", "click bell", "wait 6", "click glow-button", "wait 3"); }

        // The quest scrap picked and the thorn burned (the almanac is acquired at the next bell); the scribe's letter burned;
        // the chimney sweep at hand with the ash of the letter.
        static void ToTheChimneySweep()
        {
            Act3();
            Pick("scrap-quest(Clone)");
            Burn("thorn(Clone)");
            // Each burn gets 10 s before the next bell is rung.
            Play("wait 10");
            NextPatient();
            Burn("patient-letter(Clone)");
            Play("wait 10");
            NextPatient();
        }

        /// <summary>
        /// Sets the variable only for the body; the old value, null when unset, is put back even if
        /// the body throws, and setting null removes the variable. The name hides
        /// System.Environment, hence the full name inside.
        /// </summary>
        static void Environment(string variable, string value, Action body)
        {
            string old = System.Environment.GetEnvironmentVariable(variable);
            System.Environment.SetEnvironmentVariable(variable, value);
            try { body(); }
            finally { System.Environment.SetEnvironmentVariable(variable, old); }
        }

        [Fact]
        public void ABurnableDroppedIntoTheOpenOvenBurnsAndTheNextPatientWaitsForIt()
        {
            Start();
            Act3();
            Pick("scrap-quest(Clone)");
            At("thorn(Clone)");
            // Pressing on the thorn opens the oven and counts one burnable still due.
            Play("down");
            Assert.True(Logged("[anim] oven 3 opening"));
            Assert.Equal(1, PM.burnableCounter);
            // Dropping it at (-4, -3) instead burns nothing: the oven closes, the burn sheet comes
            // down and the bell has gone active only once.
            Play("mouse -4 -3", "up", "wait 10");
            Assert.True(Logged("[anim] oven 3 closing"));
            Assert.True(Logged("[anim] burn-sheet 0 down"));
            Assert.Equal(1, Bells);

            // The real burn: the thorn's FSM reaches burned, the counter drops to 0, the sheet
            // goes up and the bell goes active a second time, while the ash stays 0.
            Burn("thorn(Clone)");
            Play("wait 3");
            Assert.True(Logged("[fsm] thorn(Clone)/object-manager: burned -> burned"));
            Assert.Equal(0, PM.burnableCounter);
            Assert.True(Logged("[anim] burn-sheet 0 up"));
            Assert.Equal(2, Bells);
            Assert.Equal(0, Oven.currentAsh);
        }

        [Fact]
        public void AFullAshMeterLightsTheLeverWhoseAshScrapGoesToTheActsPageAndHoldsTheNextPatient()
        {
            Start();
            ToTheChimneySweep();
            // The letter left 4 ash; the lever click does nothing yet, and while the maps burn the
            // lever neither glows nor takes clicks.
            Assert.Equal(4, Oven.currentAsh);
            Play("click oven-lever");
            Burn("cursed-map(Clone)");
            Burn("cursed-map(Clone)");
            Assert.False(Logged("[anim] oven-lever 1 activated"));
            Assert.False(Oven.ovenLeverCollider.enabled);
            Play("wait 8");
            // Worked numbers: each cursed map adds 3, so 4 + 3 + 3 = 10 fills the meter; the bar
            // moves to 1.4 and the lever glows.
            Assert.Equal(10, Oven.currentAsh);
            Assert.True(Logged("[tween] ash-bar moveLocalY to 1.4"));
            Assert.True(Logged("[anim] oven-lever 0 glow-idle loop"));
            Assert.Equal(3, Bells);

            // Pulling the full lever empties the meter and spawns one scrap; the bell stays at 3
            // until that ash scrap is picked, then reaches 4.
            Play("click oven-lever", "wait 2");
            Assert.Equal(0, Oven.currentAsh);
            Assert.Equal(1, ScrapScript.scrapsSpawned);
            Play("wait 5");
            Assert.Equal(3, Bells);
            Pick("scrap-ash(Clone)");
            Play("wait 3");
            Assert.Equal(4, Bells);
            // The scrap lands on page 3, and pages 4 and 5 stay out of the visible scraps.
            Assert.Single(Almanach.scraps, s => s.isCollected && s.page == 3);
            Assert.DoesNotContain(Almanach.visibleTestFiteredScraps, s => s.page == 4 || s.page == 5);
        }

        [Fact]
        public void ADeathTakesBackThePatientsAshAndTheAshIsSavedWithTheSession()
        {
            Start();
            ToTheChimneySweep();
            Burn("cursed-map(Clone)");
            Play("wait 1");
            // One map: 4 + 3 = 7.
            Assert.Equal(7, Oven.currentAsh);
            // Left for 110 s the patient dies and that patient's 3 ash are taken back, leaving 4;
            // continuing from the saved session restores position 3 with 4 ash.
            Play("wait 110");
            Assert.True(Logged("[anim] patient 0 death"));
            Assert.Equal(4, Oven.currentAsh);

            Start(keepSaves: true);
            Play("call system ContinueGame", "wait 10");
            Assert.Equal(3, PM.currentPosition);
            Assert.Equal(4, Oven.currentAsh);
        }

        [Fact]
        public void TheEpiloguesBunLeverSpawnsAtMostTenBuns()
        {
            Start();
            NewGameAt(5, 27);
            // In act 5 at position 27 the lever starts enabled.
            Assert.True(Oven.ovenLeverCollider.enabled);
            // Eleven pulls yield only ten buns and leave the lever disabled.
            for (int i = 0; i < 11; i++) Play("click oven-lever", "wait 0.3");
            Assert.Equal(10, Count("[fsm] bun(Clone)/object-manager: start"));
            Assert.Equal(10, Oven.bunsSpawned);
            Assert.False(Oven.ovenLeverCollider.enabled);
            At("bun(Clone)");
            // Dragging one bun to (0, 1.2) takes it off the count, from 10 to 9.
            Play("down", "mouse 0 1.2", "up", "wait 0.5");
            Assert.Equal(9, Oven.bunsSpawned);
        }

        [Fact]
        public void TheAlmanacOpensOnTheNewScrapsPageAndTurnsByArrowAndBookmark()
        {
            Start();
            // The first Start makes the folder; the second, inside, keeps it and starts with the
            // steam variable pointing into that folder.
            Environment("WUNDERDOKTOR_STEAM", Path.Combine(Folder, "steam"), () =>
            {
                Start(keepSaves: true);
                ToTheChimneySweep();
                // Picking the quest scrap counts as the first scrap.
                Assert.True(Logged("[steam] achievement FIRST_SCRAP"));
                Burn("cursed-map(Clone)");
                Burn("cursed-map(Clone)");
                Play("wait 8", "click oven-lever", "wait 2");
                Pick("scrap-ash(Clone)");
                Play("wait 3", "click almanach-handle", "wait 1");
                Assert.True(Almanach.isOpen);
                Assert.True(Logged("[anim] almanach 101 setup-page-3"));
                int id = Almanach.scraps.Find(s => s.page == 3 && s.isCollected).id;
                // The slot animation's name carries the scrap id twice, as in "[anim] almanach 15
                // fade-slot-5" for id 5.
                Assert.True(Logged("[anim] almanach 1" + id + " fade-slot-" + id));

                // Right from page 3 skips pages 4 and 5, which hold no visible scrap, and sets up
                // page 6.
                Play("click arrow-right", "wait 1");
                Assert.True(Logged("[anim] almanach 101 setup-page-6"));
                Assert.True(Logged("[anim] almanach 15 fade-slot-5"));
                // Left goes back to 3, and left again wraps to 6 for its second setup; no
                // exception is logged.
                Play("click arrow-left", "wait 1", "click arrow-left", "wait 1");
                Assert.Equal(2, Count("[anim] almanach 101 setup-page-6"));
                Assert.False(Logged("Exception"));
                // The bookmark of the page already shown sets nothing up; bookmark-3 sets page 3
                // up a third time.
                Play("click bookmark-6", "wait 1");
                Assert.Equal(2, Count("[anim] almanach 101 setup-page-6"));
                Play("click bookmark-3", "wait 1");
                Assert.Equal(3, Count("[anim] almanach 101 setup-page-3"));
                Play("click almanach-handle", "wait 1");
                Assert.False(Almanach.isOpen);

                // in the menu it opens on page 1, which holds no scrap: the left arrow wraps to the last page
                Play("call system BackToMainMenu", "wait 3", "click almanach-handle", "wait 1.5", "click arrow-left", "wait 1");
                // The third setup of page 6 comes from that wrap.
                Assert.True(Logged("[anim] almanach 101 setup-page-1"));
                Assert.Equal(3, Count("[anim] almanach 101 setup-page-6"));
                Assert.False(Logged("Exception"));
            });

            // an ash scrap as the first scrap (the almanac handed over by its event) is the first scrap too
            Start();
            Environment("WUNDERDOKTOR_STEAM", Path.Combine(Folder, "steam"), () =>
            {
                Start(keepSaves: true);
                Play("call system CheatAct 3", "call system CheatPos 2", "call system ContinueGame", "wait 10", "call system SpecialEvent set-almanach-acquired");
                NextPatient();
                Burn("patient-letter(Clone)");
                Play("wait 10");
                NextPatient();
                Burn("cursed-map(Clone)");
                Burn("cursed-map(Clone)");
                Play("wait 8", "click oven-lever", "wait 2");
                Pick("scrap-ash(Clone)");
                Assert.True(Logged("[sound] scrap-collect vol"));
                Assert.True(Logged("[steam] achievement FIRST_SCRAP"));
            });
        }

        [Fact]
        public void CollectedScrapsAndReadNewspapersComeBackWithTheNextStartAndAQuestScrapCountsOnce()
        {
            Start();
            Act3();
            // The quest scrap is collected and the thorn burned before the saves carry over to the
            // next start.
            Pick("scrap-quest(Clone)");
            Assert.True(Logged("[sound] scrap-collect vol"));
            Burn("thorn(Clone)");
            Play("wait 10");
            Start(keepSaves: true);
            NewGameAt(4, 7);
            // the patient dies first: the retry's bell saves at this position, so the newspaper comes with no new highest one
            Play("click glow-button", "wait 1", "call system SpecialEvent pill-deadly", "wait 15", "click bell", "wait 6");
            Play("click glow-button", "wait 4", "click bird-letter", "wait 1");
            // The bird letter's overlay shows newspaper 4, and the press after it closes it.
            Assert.Equal("newspaper-4", Get<SpriteRenderer>("overlay-image").sprite.name);
            Play("down", "up", "wait 1");

            Start(keepSaves: true);
            // The next start activates the almanac, which opens on page 6 with slot 5 and
            // newspaper 4 set up; pressing the newspaper opens its overlay again, and a click and
            // then the handle close both.
            Assert.True(Logged("[anim] almanach 0 activate"));
            Play("click almanach-handle", "wait 1");
            Assert.True(Logged("[anim] almanach 101 setup-page-6"));
            Assert.True(Logged("[anim] almanach 15 fade-slot-5"));
            Assert.True(Logged("[anim] almanach 203 set-newspaper-4"));
            Play("click newspaper-4", "wait 1");
            Assert.True(Logged("[anim] almanach 204 press-newspaper-4"));
            Assert.Equal("activated", Get<OverlayManager>("system").overlayStatus);
            Assert.Equal("newspaper-4", Get<SpriteRenderer>("overlay-image").sprite.name);
            Play("down", "up", "wait 1", "click almanach-handle", "wait 1");
            Assert.Equal("inactive", Get<OverlayManager>("system").overlayStatus);
            Assert.False(Almanach.isOpen);

            Act3();
            Pick("scrap-quest(Clone)");
            // The same quest scrap picked again plays the duplicate sound and still counts as one
            // collected scrap.
            Assert.True(Logged("[sound] scrap-collect-duplicate"));
            Assert.Single(Almanach.scraps, s => s.isCollected);
        }

        [Fact]
        public void AnItemsEyeShowsItsOverlayAndAnyClickClosesIt()
        {
            Start();
            NewGameAt(3, 2);
            Vector3 letter = Wunderdoktor.Host.Player.Find("patient-letter(Clone)").transform.position;
            // Hovering 0.6 above the letter for 0.7 s shows its eye; clicking the eye and pressing
            // opens the letter overlay.
            Play("click glow-button", "wait 3", Invariant($"mouse {letter.x} {letter.y + 0.6f}"), "wait 0.7", "click eye", "down", "up", "wait 1");
            Assert.Equal("activated", Get<OverlayManager>("system").overlayStatus);
            Assert.Equal("letter-paper", Get<SpriteRenderer>("overlay-image").sprite.name);
            Assert.StartsWith("Dear Doctor", Get<TMPro.TextMeshProUGUI>("overlay-text").text);
            // Any press closes it and broadcasts overlay-closed.
            Play("down", "up", "wait 1");
            Assert.True(Logged("[fsm] broadcast overlay-closed"));
            Assert.Equal("inactive", Get<OverlayManager>("system").overlayStatus);

            Burn("patient-letter(Clone)");
            Play("wait 10");
            NextPatient();
            Vector3 map = Wunderdoktor.Host.Player.Find("cursed-map(Clone)").transform.position;
            // The cursed map's eye fades its drawing in, and a press fades it out.
            Play(Invariant($"mouse {map.x} {map.y + 0.6f}"), "wait 0.7", "click eye", "wait 1");
            Assert.True(Logged("[anim] cursed-map-drawing 1 fade-in"));
            Play("down", "up", "wait 1");
            Assert.True(Logged("[anim] cursed-map-drawing 1 fade-out"));

            // the ledger's pages: the edible challenge's pill (an image), the IK challenge's pose (a skeleton)
            foreach (var (position, page) in new[] { (5, "ledger-edibles-pill"), (6, "ledger-ik-page") })
            {
                // Each ledger page starts afresh in act 4: position 5's pill is the overlay image,
                // position 6's pose is a skeleton animation, and the closing press deselects the
                // matching ledger entry.
                Start();
                NewGameAt(4, position);
                Play("click glow-button", "wait 3", "click ledger", "wait 1");
                Assert.Equal("activated", Get<OverlayManager>("system").overlayStatus);
                Assert.True(position == 5 ? Get<SpriteRenderer>("overlay-image").sprite.name == page : Logged("[anim] " + page + " 1 fade-in"));
                Play("down", "up", "wait 1");
                Assert.True(Logged(position == 5 ? "[anim] ledger 11 deselect-edibles" : "[anim] ledger 11 deselect-ik"));
            }
        }

        [Fact]
        public void TheLitMixerSpawnsTheIngredientThatTheNextPatientWaitsFor()
        {
            Start();
            NewGameAt(3, 4);
            // The mixer pressed before the glow button lights up but spawns nothing; a second
            // press spawns the brew and turns the lights off.
            Play("click mixer-button", "click glow-button", "wait 3");
            Assert.False(Logged("mixer-brew(Clone)"));
            Assert.True(Logged("[anim] mixer 1 lights-on loop"));
            Play("click mixer-button", "wait 1");
            Assert.True(MixerScript.instance.ingredientWasSpawned);
            Assert.True(Logged("[anim] mixer 1 lights-off"));
            At("mixer-brew(Clone)");
            // The brew dropped at (3, -3) is not burned: the patient stays init and the bell has
            // gone active once; burning it clears the flag and lets the second bell through.
            Play("down", "mouse 3 -3", "up", "wait 10");
            Assert.Equal("init", PM.patientStatus);
            Assert.Equal(1, Bells);
            Burn("mixer-brew(Clone)");
            Play("wait 3");
            Assert.False(MixerScript.instance.ingredientWasSpawned);
            Assert.Equal(2, Bells);
        }
    }
}
