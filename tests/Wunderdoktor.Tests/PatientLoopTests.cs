using UnityEngine;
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

            Play("click glow-button", "wait 3");
            Assert.Equal("ready", pm.patientStatus);
            Assert.Equal("needle", Get<WunderTool>("system").currentTool);
            Assert.False(bm.activeRecipe.blocks[2].isCured);
            Play(SutureFirstWound);
            Play("wait 1");
            Assert.True(bm.activeRecipe.blocks[2].isCured);
            Play("wait 7");
            Assert.True(Logged("[fsm] broadcast p-exited"));
            Assert.Equal(2, pm.currentPosition);
            Assert.Equal(2, Count("[fsm] bell/bell: make-active -> active"));
        }

        [Fact]
        public void AGroupUnlocksOnlyWhenThePreviousGroupIsCured()
        {
            Start();
            NewGameAt();
            BlockManager bm = Get<BlockManager>("system");
            Assert.True(bm.activeRecipe.blocks[2].isSpawned);
            Play("wait 5");
            Assert.False(bm.activeRecipe.blocks[2].isUnlocked);
            Play("click glow-button", "wait 3");
            Assert.True(bm.activeRecipe.blocks[2].isUnlocked);
            Play("wait 5");
            Assert.False(bm.activeRecipe.blocks[3].isSpawned);
        }
    }
}
