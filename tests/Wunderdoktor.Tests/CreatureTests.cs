/*
 * Scripted playthroughs of the seven act-2 creature patients. Treat starts a new game at a patient
 * and presses the glow button unless asked not to. Each test drives pointer and click commands
 * through Play and checks log lines, wax and component fields. AssertNextPatient waits for the
 * patient to leave and checks where the queue moved. LeechScript.allLeeches is a static list, so
 * Treat clears it before every new game to keep one test's leeches out of the next.
 */
using System.Linq;
using UnityEngine;
using Wunderdoktor.Host;
using Xunit;
using static Wunderdoktor.Tests.Game;

namespace Wunderdoktor.Tests
{
    // Act 2: 2_1 leeches, 2_2 mosquito, 2_3 two spiders, 2_4 eel, 2_5 gambler eyes, 2_6 ghost head, 2_7 click-spam.
    public class CreatureTests
    {
        // A new game at the act-2 patient, who is let in; the treatment starts unless not yet.
        static void Treat(int position, bool start = true)
        {
            Start();
            LeechScript.allLeeches.Clear();
            NewGameAt(2, position);
            // The one-second wait after the glow button gives the symptom time to start before the
            // test acts.
            if (start) Play("click glow-button", "wait 1");
        }

        static void ClickAt(Vector3 p) { Play("mouse " + p.x + " " + p.y, "down", "up"); }

        static T[] All<T>() where T : Object { return Object.FindObjectsOfType<T>(); }

        static float Wax { get { return Get<HealthManager>("system").wax; } }

        static void AssertNextPatient(int position)
        {
            // Eight seconds lets the cured patient exit. Position 7 has no following position to
            // compare, so only the exit broadcast is checked for it.
            Play("wait 8");
            Assert.True(Logged("[fsm] broadcast p-exited"));
            if (position < 7) Assert.Equal(position + 1, Get<PatientManager>("system").currentPosition);
        }

        [Fact]
        public void LeechesStickToTheToolAndAreShakenOff()
        {
            Treat(1);
            WunderTool tool = Get<WunderTool>("system");
            Play("mouse 3 1.6", "mouse -3 1.6");
            // Holding the tool at (0.2, 1.6) for 3.2 seconds lets at least two leeches land, and
            // each landing plays one hit sound.
            Play("mouse 0.2 1.6", "wait 3.2");
            int stuck = tool.leechAmount;
            Assert.True(stuck >= 2);
            Assert.Equal(stuck, Count("[sound] ghosts-leeches-hit"));
            Assert.All(LeechScript.allLeeches, l => Assert.Equal(tool.wundertool.transform, l.transform.parent));
            // A small move does not shake off a leech, while a full swing to x = 3 removes exactly
            // one.
            Play("mouse 0.4 1.6");
            Assert.Equal(stuck, tool.leechAmount);
            Play("mouse 3 1.6");
            Assert.Equal(stuck - 1, tool.leechAmount);
            // The remaining swings alternate sides. With three leeches, i = 1 swings to -3 and i =
            // 2 swings to 3, removing the last two.
            for (int i = 1; i < stuck; i++) Play(i % 2 == 1 ? "mouse -3 1.6" : "mouse 3 1.6");
            Assert.Equal(0, tool.leechAmount);
            Assert.Empty(LeechScript.allLeeches);
            Assert.All(tool.leechPositions, p => Assert.Equal(0, p.occupiedBy));
            Play("wait 1.2");
            // Every shaken-off leech logs one detach line after its fall.
            Assert.Equal(stuck, Count(" detached-"));
            Play("click leech-nest(Clone)");
            AssertNextPatient(1);
        }

        [Fact]
        public void MosquitoEggsHatchAndTheMosquitoesLayEggsUntilAllAreSquashed()
        {
            Treat(2, false);
            // Clicking a mosquito before the treatment starts must not reach its object manager.
            Play("click mosquito(Clone)");
            Assert.False(Logged("mosquito(Clone)/object-manager: MOUSE DOWN"));
            Play("click glow-button", "wait 5");
            Assert.True(Logged("[sound] mosquito-egg-hatching"));
            Assert.True(Logged("[sound] mosquito-egg-laying"));
            Assert.True(Count("[fsm] mosquito(Clone)/object-manager: start -> locked") >= 2);
            // The loop is capped at 30 clicks, so it ends even if a mosquito is never squashed,
            // and the following Assert.Null then fails the test.
            for (int i = 0; i < 30 && Player.Find("mosquito(Clone)") != null; i++) Play("click mosquito(Clone)", "wait 0.1");
            Assert.Null(Player.Find("mosquito(Clone)"));
            AssertNextPatient(2);
        }

        [Fact]
        public void AMosquitoFliesOnlyToAFreeSlotOfItsAreaAndLaysOnlyWhereNoSymptomSits()
        {
            Treat(2, false);
            // Blocking spawns in slot-head-1 and slot-head-3 leaves slots 2 and 4 as the only free
            // head slots.
            Get<SymptomAttachmentSlot>("slot-head-1").noMosquitoSpawn = Get<SymptomAttachmentSlot>("slot-head-3").noMosquitoSpawn = true;
            Play("click glow-button", "wait 12");
            StatusManager[] mosquitoes = All<MosquitoScript>().Select(m => m.GetComponent<StatusManager>()).ToArray();
            Assert.Equal(2, Count("[sound] mosquito-egg-hatching"));
            Assert.Equal(1, Count("[sound] mosquito-egg-laying"));
            // Two hatchings and one laying leave the mosquitoes in slot-head-2 and slot-head-4.
            // Slot-head-4 holds a symptom, and slot-head-2 holds no egg.
            Assert.Equal(new[] { "slot-head-2", "slot-head-4" }, mosquitoes.Select(s => s.attachmentSlot.name).OrderBy(n => n));
            Assert.True(Get<SymptomAttachmentSlot>("slot-head-4").occSym);
            Assert.False(Get<SymptomAttachmentSlot>("slot-head-2").occEgg);
        }

        [Fact]
        public void SpidersJumpToTheTableAreSquashedThereAndEveryOtherOneIsBurned()
        {
            Treat(3, false);
            Play("click glow-button");
            // Waits in 0.02-second steps, at most 60 of them (1.2 seconds), until a spider starts
            // moving, so the next click lands mid-jump and is missed.
            for (int i = 0; i < 60 && !Logged("move along path"); i++) Play("wait 0.02");
            Play("click spider(Clone)");
            Assert.True(Logged("spider(Clone)/object-manager: missed -> unlocked"));
            Play("wait 2.5");
            SpiderScript[] spiders = All<SpiderScript>();
            // After 2.5 seconds both spiders sit on the table at y = -3.5, to three decimals.
            Assert.All(spiders, s => Assert.Equal(-3.5f, s.transform.position.y, 3));
            Assert.Equal(2, Count("[anim] spider(Clone) 0 open-eyes"));
            ClickAt(spiders[0].transform.position);
            Assert.True(Logged("not-burnable -> dying"));
            Play("wait 1.2");
            ClickAt(spiders[1].transform.position);
            // The second squashed spider becomes burnable, which raises the patient's burnable
            // counter to 1.
            Assert.True(Logged("spider(Clone)/object-manager: burnable -> burnable"));
            Assert.Equal(1, Get<PatientManager>("system").burnableCounter);
            // Dragging to (-8.3, -3) burns the spider, and 0.1 seconds later the counter is back
            // to 0.
            Play("wait 0.5", "down", "mouse -8.3 -3", "wait 0.1", "up");
            Assert.True(Logged("spider(Clone)/object-manager: burned -> despawned"));
            Play("wait 0.1");
            Assert.Equal(0, Get<PatientManager>("system").burnableCounter);
            AssertNextPatient(3);
        }

        [Fact]
        public void TheEelBitesTheHandAtItsLureAndIsCuredByItsPearlTakenWhileItBites()
        {
            Treat(4);
            // The pearl cannot be taken before a bite, so this click does not reach its object
            // manager.
            Play("wait 1", "click eel-pearl(Clone)");
            Assert.False(Logged("eel-pearl(Clone)/object-manager: MOUSE DOWN"));
            float wax = Wax;
            Play("mouse 0.2 2.4", "wait 0.5");
            Assert.True(Logged("[anim] eel(Clone) 1 bite"));
            Assert.True(wax - Wax >= 10f);
            Play("mouse 2 0", "wait 1.5");
            wax = Wax;
            // Hovering on the lure and taking the pearl within 0.1 seconds cures the eel at a cost
            // of less than 1 wax.
            Play("mouse 0.2 2.4", "wait 0.1", "mouse -0.4 1.6", "down", "up");
            Assert.True(wax - Wax < 1f);
            Assert.True(Logged("[fsm] eel(Clone)/object-manager: unlock -> cured"));
            Assert.True(Logged("[sound] eel-cured"));
            AssertNextPatient(4);
        }

        [Fact]
        public void TheEelBitesOncePerBite()
        {
            Treat(4);
            Play("wait 1", "mouse 0.2 2.4", "wait 0.4");
            float wax = Wax;
            // Leaving the lure and returning during the same bite costs less than 1 wax. Only
            // after a 1.2-second pause does a new bite take 10 or more.
            Play("mouse 2 0", "mouse 0.2 2.4", "wait 0.3");
            Assert.True(wax - Wax < 1f);
            Play("mouse 2 0", "wait 1.2");
            wax = Wax;
            Play("mouse 0.2 2.4", "wait 0.5");
            Assert.True(wax - Wax >= 10f);
        }

        [Fact]
        public void TheGoldenEyeIsFollowedOverThreeRounds()
        {
            Treat(5);
            GamblerEyes gambler = Get<GamblerEyes>("gambler-eyes(Clone)");
            float wax = Wax;
            Play("click gambler-eye-1");
            // Clicking an eye before the round starts costs almost nothing.
            Assert.True(wax - Wax < 0.5f);
            bool missed = false;
            for (int round = 0; round < 3; round++)
            {
                // Waits at most 300 × 0.02 = 6 seconds for the first eye's collider, which marks
                // the start of a round.
                for (int i = 0; i < 300 && !gambler.eyes[0].coll.enabled; i++) Play("wait 0.02");
                int golden = gambler.eyes.FindIndex(e => e.isGolden) + 1;
                wax = Wax;
                // The first time through round 1, the click goes to golden % 3 + 1, which is
                // always a different eye (golden 3 gives 1). It costs more than 1.9 wax, and
                // round-- repeats the round, so four clicks are made in all.
                Play("click gambler-eye-" + (round == 1 && !missed ? golden % 3 + 1 : golden));
                if (round == 1 && !missed) { missed = true; round--; Assert.True(wax - Wax > 1.9f); }
            }
            Play("wait 3");
            Assert.True(Logged("[sound] gambler-eyes-cured"));
            Assert.True(Logged("[fsm] gambler-eyes(Clone)/object-manager: cured -> cured"));
            AssertNextPatient(5);
        }

        [Fact]
        public void ThePearlCodeOpensTheSocketForTheJewelAndTheGhostHeadIsAcquired()
        {
            Treat(6);
            AttachmentArea socket = Get<AttachmentArea>("jewel-socket");
            // Before the pearl code is entered, dropping the jewel at (0.2, 2.1) does not attach
            // it.
            Play("mouse 1 1.6", "down", "mouse 0.2 2.1", "wait 0.1", "up");
            Assert.False(Logged("ghostjewel(Clone)/object-manager: attached"));
            // The code is 2, 1, 3, 1: after the first three pearls the socket stays closed, and
            // the fourth opens it.
            Play("click pearl-2", "click pearl-1", "click pearl-3");
            Assert.False(socket.areaIsEnabled);
            Play("click pearl-1");
            Assert.True(socket.areaIsEnabled);
            Play("mouse 0.2 2.1", "down", "wait 0.1", "up");
            Assert.True(Logged("[fsm] ghosthead(Clone)/object-manager: gem-placed -> cured"));
            // Placing the gem sets the persistent ghosthead-acquired trigger in the save system.
            Assert.True(Get<SavegameSystem>("system").persistentTriggers.Find(t => t.triggerID == "ghosthead-acquired").triggerBool);
            Play("wait 2.5");
            Assert.Null(Player.Find("ghostjewel(Clone)"));
            Assert.True(Get<PickableObject>("ghosthead(Clone)").isPickable);
            Assert.True(Get<HealthManager>("system").glowButtonColl.enabled);
            AssertNextPatient(6);
        }

        [Fact]
        public void AWrongPearlStartsTheCodeOverAndADeathTakesBackTheAcquiredGhostHead()
        {
            Treat(6);
            // The trailing 2, 1, 3, 1 in this sequence must not open the socket, so the mistaken
            // third pearl does not count as the start of a new code.
            foreach (int pearl in new[] { 2, 1, 2, 1, 3, 1 }) Play("click pearl-" + pearl);
            Assert.False(Get<AttachmentArea>("jewel-socket").areaIsEnabled);
            foreach (int pearl in new[] { 2, 1, 3, 1 }) Play("click pearl-" + pearl);
            Assert.True(Get<AttachmentArea>("jewel-socket").areaIsEnabled);

            SavegameSystem.PersistentTrigger acquired = Get<SavegameSystem>("system").persistentTriggers.Find(t => t.triggerID == "ghosthead-acquired");
            Play("mouse 1 1.6", "down", "mouse 0.2 2.1", "wait 0.1", "up");
            Assert.True(acquired.triggerBool);
            // Calling the deadly-pill event kills the patient, and the death clears the acquired
            // trigger that the jewel had just set.
            Play("call system SpecialEvent pill-deadly", "wait 0.1");
            Assert.True(Logged("[anim] patient 0 death"));
            Assert.False(acquired.triggerBool);
            Play("wait 15", "click bell", "wait 6");
            // After the bell the same patient is loaded again, so its patient line appears twice.
            Assert.Equal(2, Count("Patient: 2_6"));
        }

        [Fact]
        public void TheClickSpamSymptomGoesThroughItsStages()
        {
            Treat(7, false);
            // A click before the glow button must not count. Each click after it plays one click
            // sound, and 7 to 9 clicks cure the symptom.
            Play("click click-spam(Clone)", "click glow-button", "wait 1");
            int clicks = 0;
            for (; clicks < 12 && !Logged("click-spam(Clone)/object-manager: cured"); clicks++) Play("click click-spam(Clone)");
            Assert.InRange(clicks, 7, 9);
            Assert.Equal(clicks, Count("[sound] click-spam-click"));
            int stage2 = Engine.Lines.FindIndex(l => l.Contains("click-spam(Clone) 5 stage-2")), stage3 = Engine.Lines.FindIndex(l => l.Contains("click-spam(Clone) 5 stage-3"));
            // Stage 2 must be logged before stage 3. If stage 3 is never logged, FindIndex gives
            // -1 and the range check fails.
            Assert.InRange(stage2, 0, stage3 - 1);
            AssertNextPatient(7);
        }
    }
}
