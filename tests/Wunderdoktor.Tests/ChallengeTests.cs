/*
 * Scripted playthroughs of act-4 challenges, each started with Start and NewGameAt(4, n) and
 * driven through Play with text commands such as click, wait, mouse, down, up and call. Each test
 * then checks the outcome through the shared log in Engine.Lines (via Logged and Count) and
 * through fields read with Get. Marks taken from Engine.Lines.Count limit a check to the lines
 * logged after that point. A test that restarts with Start runs a second scenario from a new game.
 * Most tests end by asserting that no log line contains "Exception".
 */
using System.Linq;
using UnityEngine;
using Wunderdoktor.Host;
using Xunit;
using static Wunderdoktor.Tests.Game;

namespace Wunderdoktor.Tests
{
    public class ChallengeTests
    {
        /// <summary>
        /// Builds a "mouse x y" command from the object's world position, so the pointer lands
        /// where the object currently is.
        /// </summary>
        static string MouseAt(GameObject go) { return "mouse " + go.transform.position.x + " " + go.transform.position.y; }

        // The keys of the first four notes stein plays after log line `from`.
        static string[] SteinsMelody(int from)
        {
            // Each matching sound line names a note letter right after the prefix, and its index
            // in "cegb" plus one gives the key number: "[sound] instruments-stein-e…" yields index
            // 1 and so "click pollen-key-2". A letter outside "cegb" gives index -1 and so key 0.
            // Fewer than four notes in the log gives a shorter array.
            return Engine.Lines.Skip(from).Where(l => l.StartsWith("[sound] instruments-stein-")).Take(4)
                .Select(l => "click pollen-key-" + ("cegb".IndexOf(l["[sound] instruments-stein-".Length]) + 1)).ToArray();
        }

        [Fact]
        public void TheInstrumentPlaysSteinsMelodyBackAndIsCuredAndTheMusicBlockAsksForAnotherSong()
        {
            Start();
            NewGameAt(4, 1);
            int mark = Engine.Lines.Count;
            // Pressing the glow button starts the treatment, and the five seconds give stein time
            // to play the four notes that SteinsMelody then reads.
            Play("click glow-button", "wait 5");
            string[] melody = SteinsMelody(mark);
            Assert.Equal(4, melody.Length);
            // Picks the first key that melody[0] does not end with, so this press is certain to be
            // wrong: if the melody starts with key 1, "2" is chosen.
            string wrong = new[] { "1", "2", "3", "4" }.First(k => !melody[0].EndsWith(k));
            Play("click pollen-key-" + wrong);
            Assert.True(Logged("[anim] pollen-nose(Clone) 6" + wrong + " pressed-" + wrong));
            var instrument = Get<StatusManager>("pollen-nose(Clone)");
            Assert.False(instrument.symptomIsCured);

            // Replaying the captured melody after the wrong press must still cure the instrument,
            // so a mistake does not lock out a later correct attempt.
            Play(melody);
            Assert.True(instrument.symptomIsCured);
            Assert.True(Logged("[anim] stein 10 transmission-stop"));

            // A new mark, because the music block's request for another song must be read from
            // notes logged after the cure.
            mark = Engine.Lines.Count;
            Play("wait 4");
            Assert.True(Logged("[fsm] music-symptom(Clone)/object-manager: unlock -> unlocked"));
            Play(SteinsMelody(mark));
            Assert.True(Logged("[fsm] music-symptom(Clone)/object-manager: cured -> cured"));
            mark = Engine.Lines.Count;
            Play("wait 1", "click pollen-key-1");
            // A key pressed after the music block is cured must still sound the instrument at full
            // volume.
            Assert.Contains("[sound] instruments-pollen-nose-c vol=1", Engine.Lines.Skip(mark));
            Play("wait 8");
            // Curing this challenge moves the patient queue on from position 1 to 2.
            Assert.Equal(2, Get<PatientManager>("system").currentPosition);
            Assert.False(Logged("Exception"));

            // started again, or asked for a song, while stein plays: one melody at a time
            Start();
            NewGameAt(4, 1);
            // StartInstrument is called directly while stein's melody may still be playing, to
            // test a start that overlaps the melody.
            Play("click glow-button", "wait 3", "call pollen-nose(Clone) StartInstrument");
            mark = Engine.Lines.Count;
            Play("wait 6");
            // The upper bounds of this range and the later one limit how many stein notes the
            // window may hold.
            Assert.InRange(Engine.Lines.Skip(mark).Count(l => l.StartsWith("[sound] instruments-stein-")), 4, 10);
            DebugTests.StartDebug();
            // Builds a level through the debug screen with one pollen-nose symptom in slot-head-2
            // and a Music entry bound to pollen-nose. NewGameAt with no arguments then starts it.
            DebugTests.Paste(DebugTests.Entry, DebugTests.Go, "SpawnSingleSymptom|spawn=1|unlock=3|sym=pollen-nose|slot=slot-head-2", "Music:pollen-nose|spawn=1|unlock=3", DebugTests.Exit);
            NewGameAt();
            mark = Engine.Lines.Count;
            Play("click glow-button", "wait 9");
            Assert.InRange(Engine.Lines.Skip(mark).Count(l => l.StartsWith("[sound] instruments-stein-")), 4, 14);
        }

        [Fact]
        public void TheGhostScaresThePatientIsBanishedWhenTheWoundIsSuturedAndIsSlapped()
        {
            Start();
            NewGameAt(4, 2);
            Play("click glow-button", "wait 8");
            Assert.True(Logged("[anim] patient 0 scared"));
            GameObject ghost = Player.Find("ghost-scarer(Clone)");
            // Sweeping the pointer from (3, 3) onto the ghost is the slap gesture. Before the
            // wound is sutured it must not register.
            Play("mouse 3 3", MouseAt(ghost), "wait 0.5");
            Assert.False(Logged("slapped"));

            Play(SutureFirstWound);
            Play("wait 3");
            Assert.True(Logged("[fsm] ghost-scarer(Clone)/object-manager: blocks-cured -> banished"));
            Assert.True(Logged("[anim] ghost-scarer(Clone) 0 stunned loop"));
            // After banishment the same sweep does slap the ghost, which ends the challenge in its
            // cured state.
            Play("mouse 3 3", MouseAt(ghost), "wait 0.5");
            Assert.True(Logged("[fsm] ghost-scarer(Clone)/object-manager: slapped -> cured"));
            Play("wait 8");
            Assert.Equal(3, Get<PatientManager>("system").currentPosition);
            Assert.False(Logged("Exception"));
        }

        [Fact]
        public void PoisonDripsPearlsAndDrainsTheCandleFasterUntilItsBoilIsPopped()
        {
            Start();
            NewGameAt(4, 3);
            // Clicking the boil before the treatment starts must not set off the poison.
            Play("click poison-boil(Clone)");
            Assert.False(Logged("[sound] poison-idle"));
            Play("click glow-button", "wait 4");
            var health = Get<HealthManager>("system");
            // While the poison is active the candle decays at 1.25 rather than 1.
            Assert.Equal(1.25f, health.decaySpeed);
            Assert.True(Logged("[anim] patient 0 poisoned-body"));
            Assert.True(Count("[fsm] poison-pearl(Clone)/pearl: start") >= 3);

            Play("click poison-boil(Clone)");
            // The pearl count after popping is the baseline: no new pearls may start in the next
            // two seconds.
            int pearls = Count("[fsm] poison-pearl(Clone)/pearl: start");
            Play("wait 2");
            Assert.Equal(pearls, Count("[fsm] poison-pearl(Clone)/pearl: start"));
            Assert.Equal(1f, health.decaySpeed);
            Assert.True(Logged("[sound] stop-all poison-idle"));
            Assert.False(Logged("Exception"));
        }

        [Fact]
        public void WhenThePatientDiesTheGhostStopsUnslappedAndItsChallengeGoesAndThePoisonStopsForTheRetry()
        {
            Start();
            NewGameAt(4, 2);
            // Cutting wax by 100 during the ghost challenge leads to the retry checked next. The
            // ghost scares but must never reach its stunned state.
            Play("click glow-button", "wait 6", "call system ModifyWax -100", "wait 12");
            int scares = Count("[anim] patient 0 scared");
            Assert.True(scares > 0);
            Assert.False(Logged("stunned"));
            // The bell starts the retry, where the ghost scares again but its challenge is never
            // completed.
            Play("click bell", "wait 6", "click glow-button", "wait 6");
            Assert.True(Count("[anim] patient 0 scared") > scares);
            Assert.False(Logged("blocks-cured"));
            Assert.False(Logged("Exception"));

            Start();
            NewGameAt(4, 3);
            // The poison case uses the same wax cut. After the bell no more pearls may start and
            // the decay speed must be back to 1.
            Play("click glow-button", "wait 3", "call system ModifyWax -100", "wait 12");
            int pearls = Count("[fsm] poison-pearl(Clone)/pearl: start");
            Play("click bell", "wait 6");
            Assert.Equal(pearls, Count("[fsm] poison-pearl(Clone)/pearl: start"));
            Assert.Equal(1f, Get<HealthManager>("system").decaySpeed);
            Assert.False(Logged("Exception"));
        }

        [Fact]
        public void ACuredSymptomExplodesFadesAnimatesOrIsDestroyedAsItsCuredEffectSays()
        {
            Start();
            NewGameAt(4, 4);
            // Each of the four boils is cured in the same frame, so the effects differ only by
            // their cured-effect setting.
            Play("click glow-button", "wait 3", "click boil-explode(Clone)", "click boil-fade(Clone)", "click boil-animate(Clone)", "click boil-destroy(Clone)");
            Assert.True(Logged("[d2d] fracture boil-explode(Clone) into 6"));
            var pieces = Object.FindObjectsOfType<Destructible2D.D2dDestructible>().Where(d => d.name.StartsWith("boil-explode")).ToList();
            Assert.Equal(6, pieces.Count);
            // Every fractured piece must be thrown with some velocity rather than left at rest.
            Assert.All(pieces, d => Assert.NotEqual(Vector2.zero, d.GetComponent<Rigidbody2D>().velocity));
            Assert.Null(Player.Find("boil-destroy(Clone)"));
            Assert.NotNull(Player.Find("boil-animate(Clone)"));
            Assert.True(Logged("[anim] boil-animate(Clone) 0 popped"));

            // After one second all six pieces are destroyed and the animated boil is gone. The
            // fading boil keeps its object but loses its art child.
            Play("wait 1");
            Assert.Equal(6, Count("[d2d] destroy boil-explode(Clone)"));
            Assert.Null(Player.Find("boil-animate(Clone)"));
            Assert.Null(Player.Find("boil-fade(Clone)").transform.Find("art"));
            Assert.False(Logged("Exception"));
        }

        [Fact]
        public void TheLedgerShowsTheCuringPillAndOnlyThatOneFedCuresTheEdibleChallenge()
        {
            Start();
            NewGameAt(4, 5);
            // Opening the ledger and clicking once must show the edibles page being deselected.
            Play("click glow-button", "wait 4", "click ledger", "wait 1", "down", "up", "wait 2");
            Assert.True(Logged("[anim] ledger 11 deselect-edibles"));
            PickableObject[] pills = Object.FindObjectsOfType<PickableObject>().Where(p => p.name == "pill(Clone)").ToArray();
            Assert.Equal(2, pills.Length);
            Play(MouseAt(pills[0].gameObject), "down", "mouse -5 -2.5", "mouse -4 -2.5", "up", "wait 0.5");
            var block = Get<BlockManager>("system").activeRecipe.blocks[2];
            // The active recipe's third block lists the right pill among its objects, so the pill
            // not in that list is the wrong one.
            GameObject wrong = pills.First(p => !block.blockObjects.Contains(p.gameObject)).gameObject;
            GameObject right = pills.First(p => p.gameObject != wrong).gameObject;
            float wax = Get<HealthManager>("system").wax;

            // Dragging a pill up to (0, 1.2) feeds it. The wrong pill costs between 10 and 12 wax
            // and does not complete the challenge.
            Play(MouseAt(wrong), "down", "mouse -3 0", "mouse 0 1.2", "up", "wait 1");
            Assert.True(Logged("[sound] patient-eating-deadly"));
            Assert.InRange(wax - Get<HealthManager>("system").wax, 10f, 12f);
            Assert.False(Logged("edible-complete"));

            Play(MouseAt(right), "down", "mouse -3 0", "mouse 0 1.2", "up", "wait 1");
            Assert.True(Logged("[sound] patient-eating-cured"));
            Assert.True(Logged("[fsm] broadcast edible-complete"));
            Play("wait 8");
            Assert.Equal(6, Get<PatientManager>("system").currentPosition);
            Assert.False(Logged("Exception"));
        }

        [Fact]
        public void TheIKPoseIsReadInTheLedgerAndPosedLimbByLimb()
        {
            Start();
            NewGameAt(4, 6);
            // Dragging the left arm before the ledger is read only plays a pantomime: the patient
            // is not grabbed.
            Play("click glow-button", "wait 4", "mouse -1.6 -0.5", "down", "mouse -2.2 2.2", "up");
            Assert.False(Logged("ik-patient-grab"));
            Assert.True(Logged("[anim] puppet 1 pantomime-arm-left-1"));

            Play("click ledger", "wait 1", "down", "up", "wait 1");
            // After the ledger is read, the arm is dragged through (-1.9, 1) with a pause before
            // its target, and it ends with the anchor returning and the handle marked finished.
            Play("mouse -1.6 -0.5", "down", "mouse -1.9 1", "wait 0.4", "mouse -2.2 2.2", "up", "wait 1");
            Assert.True(Logged("[fsm] ik-bone-arm-left/anchor: return"));
            Assert.Equal("finished", Get<PuppetHandler>("ik-handle-arm-left").targetStatus);
            Assert.False(Logged("ik-challenge(Clone)/object-manager: cured"));
            Play("mouse 0 2.2", "down", "mouse -0.6 2.5", "mouse -1.2 2.8", "up", "wait 1");
            Assert.True(Logged("[fsm] ik-challenge(Clone)/object-manager: cured -> cured"));
            // The head handle stays exactly where the drag released it.
            Assert.Equal(new Vector3(-1.2f, 2.8f, 0f), Player.Find("ik-handle-head").transform.position);
            Play("wait 8");
            Assert.Equal(7, Get<PatientManager>("system").currentPosition);
            Assert.False(Logged("Exception"));
        }

        [Fact]
        public void TheBirdBringsTheNewspaperLetterWhichOpensAndCloses()
        {
            Start();
            NewGameAt(4, 7);
            // A click one second in, before the bird has brought the letter, must not open it.
            Play("click glow-button", "wait 1", "click bird-letter");
            Assert.False(Logged("[sound] bird-paper"));

            Play("wait 3", "click bird-letter", "down", "up");
            Assert.True(Logged("[anim] bird 100 letter-open"));
            // Opening the letter records act 4's newspaper as the highest one read.
            Assert.Equal(4, SavegameSystem.instance.highestNewspaperRead);
            Assert.False(Logged("letter-close"));
            Play("wait 1", "down", "up", "wait 1");
            Assert.True(Logged("[anim] bird 100 letter-close"));
            Assert.True(Logged("[anim] bird 0 exit-helm"));
            Assert.True(Logged("[fsm] bird-symptom(Clone)/object-manager: cured -> cured"));
            Assert.False(Logged("Exception"));
        }
    }
}
