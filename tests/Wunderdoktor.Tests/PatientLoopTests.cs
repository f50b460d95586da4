/*
 * Drives the patient loop with scripted play commands, then checks patient, block and recipe state
 * after each step. Every scenario calls Start and then NewGameAt before it reads components from
 * the system object. The second test swaps the current culture inside try/finally, so later tests
 * run under the system's culture again.
 */
using System.Globalization;
using UnityEngine;
using Wunderdoktor.Host;
using Xunit;
using static Wunderdoktor.Tests.Game;

namespace Wunderdoktor.Tests
{
    public class PatientLoopTests
    {
        [Fact]
        public void APatientIsSetFromTheDataEntersIsCuredLeavesAndTheNextComes()
        {
            Start();
            NewGameAt();
            PatientManager pm = Get<PatientManager>("system");
            BlockManager bm = Get<BlockManager>("system");
            Assert.Equal("Grubb", pm.currentLastName);
            Assert.Equal("Tanner", pm.currentOccupation);
            Assert.Equal("male", pm.currentGender);
            Assert.True(Logged("[anim] patient 51 setup-width-body-2"));
            Assert.Equal("entered", pm.patientStatus);
            Assert.Equal(4, bm.activeRecipe.highestUnlockGroup);

            // The glow button starts the treatment. Three seconds later the patient is ready and
            // the needle is the tool, while block 2 is still uncured.
            Play("click glow-button", "wait 3");
            Assert.Equal("ready", pm.patientStatus);
            Assert.Equal("needle", Get<WunderTool>("system").currentTool);
            Assert.False(bm.activeRecipe.blocks[2].isCured);
            Play(SutureFirstWound);
            Play("wait 1");
            Assert.True(bm.activeRecipe.blocks[2].isCured);
            // After the cure the patient walks out, the exit broadcast moves the position from 1
            // to 2, and the bell becomes active a second time, once for each patient.
            Play("wait 7");
            Assert.True(Logged("[fsm] broadcast p-exited"));
            Assert.Equal(2, pm.currentPosition);
            Assert.Equal(2, Count("[fsm] bell/bell: make-active -> active"));

            // a block whose symptom is gone before it unlocks is cured at its unlock
            Start();
            NewGameAt();
            // The wound is despawned before the glow button, so block 2 has no symptom left when
            // it unlocks, and the patient still leaves within eight seconds.
            Play("call wound(Clone) SendEvent despawn", "click glow-button", "wait 8");
            Assert.True(Logged("[fsm] broadcast p-exited"));
            Assert.Equal(2, Get<PatientManager>("system").currentPosition);
        }

        [Fact]
        public void AGroupUnlocksOnlyWhenThePreviousGroupIsCured()
        {
            Start();
            NewGameAt();
            BlockManager bm = Get<BlockManager>("system");
            Assert.True(bm.activeRecipe.blocks[2].isSpawned);
            // Waiting alone leaves block 2 locked and only the glow button unlocks it; block 3
            // stays unspawned because block 2 is not yet cured.
            Play("wait 5");
            Assert.False(bm.activeRecipe.blocks[2].isUnlocked);
            Play("click glow-button", "wait 3");
            Assert.True(bm.activeRecipe.blocks[2].isUnlocked);
            Play("wait 5");
            Assert.False(bm.activeRecipe.blocks[3].isSpawned);

            // symbiotic symptoms go on to the next host when one is full; on a system with a decimal comma the recipe's numbers read the same
            CultureInfo system = CultureInfo.CurrentCulture, comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            comma.NumberFormat.NumberGroupSeparator = ".";
            try
            {
                DebugTests.StartDebug();
                CultureInfo.CurrentCulture = comma;
                // Two eel-pearl ornament blocks, aimed at hosts 1 and 3, start two eel-pearl
                // clones; the 1.5-second pause block finishes within the four-second wait.
                DebugTests.Paste(DebugTests.Entry, DebugTests.Go, "HiddenPatchWound|spawn=1|unlock=3|amount=2", "SpawnOrnamentSymptoms|spawn=1|unlock=3|sym=eel-pearl|target=1",
                    "EmptyBlock|spawn=1|unlock=3", "SpawnOrnamentSymptoms|spawn=1|unlock=3|sym=eel-pearl|target=3", "PauseBlock:1.5|spawn=1|unlock=3", DebugTests.Exit);
                NewGameAt();
                Assert.Equal(2, Count("eel-pearl(Clone)/object-manager: start"));
                Play("click glow-button", "wait 4");
                Assert.True(Logged("pause-symptom(Clone)/object-manager: FINISHED -> cured"));

                Start();
                CultureInfo.CurrentCulture = comma;
                // Start sets a culture of its own, so the comma culture is set again; patient 2_4
                // must then place its eel-pearl at x -0.6, compared to three decimals.
                NewGameAt(2, 4);
                Assert.Equal(-0.6f, Player.Find("eel-pearl(Clone)").transform.localPosition.x, 3);
            }
            finally { CultureInfo.CurrentCulture = system; }
        }
    }
}
