/*
 * Exercises the tools and the hazards they meet by moving, pressing and releasing the mouse in
 * world coordinates, then reading tool, symptom and FSM state. Treat restarts at an act 1 position
 * and begins its treatment, so each test works on that position's symptoms: the needle at 1, the
 * scalpel at 3, the lupe at 4, the hand at 5, and thorns, crust and slap at 6. Wax is read before
 * and after each hurt to show a loss of more than 4.9.
 */
using UnityEngine;
using Wunderdoktor.Host;
using Xunit;
using static Wunderdoktor.Tests.Game;

namespace Wunderdoktor.Tests
{
    public class ToolTests
    {
        /// <summary>
        /// Reads the active state name of the PlayMakerFSM on the named object.
        /// </summary>
        static string State(string name) { return Get<PlayMakerFSM>(name).ActiveStateName; }
        static float Wax() { return Get<HealthManager>("system").wax; }
        static void Treat(int position) { Start(); NewGameAt(1, position); Play("click glow-button", "wait 3"); }
        /// <summary>
        /// One stroke from x -0.1 to 0.5 along y 1.6, holding 0.2 seconds at 0.2 and at 0.5; it
        /// sutures the first wound at position 6.
        /// </summary>
        static readonly string[] Suture6 = { "mouse -0.1 1.6", "down", "mouse 0.2 1.6", "wait 0.2", "mouse 0.5 1.6", "wait 0.2", "up", "wait 0.5" };

        [Fact]
        public void TheNeedleStitchesInOrderAndFallsBackToTheLastPointWhenLetGo()
        {
            Treat(1);
            // the patient dies while the first line is drawn; the retry's lines are not faded away
            Play("mouse -0.1 1.6", "down", "wait 0.2", "call system SpecialEvent pill-deadly", "wait 0.1", "up", "mouse 0.35 2", "wait 15", "click bell", "wait 12", "click glow-button", "wait 3");
            NeedleSystem needle = Get<NeedleSystem>("needle-system");
            NeedlePointManager wound = Get<NeedlePointManager>("wound(Clone)");
            // A stroke that starts at the last point, 0.5, draws nothing: stitching must begin at
            // -0.1.
            Play("mouse 0.5 1.6", "down", "wait 0.2", "up");
            Assert.Empty(needle.needleLines);
            // Dragging from the first point across the second leaves two lines and makes point 2
            // active.
            Play("mouse -0.1 1.6", "down", "wait 0.2", "mouse 0.2 1.6", "wait 0.2");
            Assert.Equal(2, needle.needleLines.Count);
            Assert.Equal("active", wound.needlePoints[2].status);
            // Letting go away from any point drops the loose line. One line remains, point 1 is
            // active again and point 2 inactive, so the next stroke starts at 0.2.
            Play("mouse 0.35 2", "up");
            Assert.Single(needle.needleLines);
            Assert.Equal("active", wound.needlePoints[1].status);
            Assert.Equal("inactive", wound.needlePoints[2].status);
            // Finishing from 0.2 to 0.5 cures the wound and clears every line.
            Play("mouse 0.2 1.6", "down", "wait 0.2", "mouse 0.5 1.6", "wait 0.2", "up", "wait 1");
            Assert.True(Logged("[fsm] wound(Clone)/object-manager: sutured -> cured"));
            Assert.Empty(needle.needleLines);
        }

        [Fact]
        public void TheScalpelSlicesEachPointOncePerStrokeAndItsEdgeIsHurtByAThorn()
        {
            Treat(3);
            Assert.Equal("scalpel", Get<WunderTool>("system").currentTool);
            SlicePointManager boil = Get<SlicePointManager>("boil(Clone)");
            // The stroke reaches point 0 at -0.05 and comes back over it. Point 0 is sliced once
            // and point 1 not at all, and the scalpel holds that one point until release empties
            // its list.
            Play("mouse -0.5 1.6", "down", "wait 0.3", "mouse -0.05 1.6", "mouse -0.5 1.6", "wait 0.1");
            Assert.True(boil.slicePoints[0].isSliced);
            Assert.False(boil.slicePoints[1].isSliced);
            Assert.Single(Get<ScalpelCollider>("scalpel").slicePoints);
            Play("up");
            Assert.Empty(Get<ScalpelCollider>("scalpel").slicePoints);
            float wax = Wax();
            // Pressing on the thorn at 0.2, 2 plays its damage animation and costs more than 4.9
            // wax.
            Play("mouse 0.2 2", "down", "wait 0.3");
            Assert.True(Logged("[anim] thorn-obstacle(Clone) 1 damage"));
            Assert.True(Wax() < wax - 4.9f);
            // The second stroke crosses the rest of the boil, which cures exactly once.
            Play("mouse 0.2 1.6", "mouse 1 1.6", "wait 0.1", "up", "wait 0.5");
            Assert.Equal(1, Count("boil(Clone)/object-manager: sliced -> cured"));
        }

        [Fact]
        public void TheLupeRevealsTheHiddenWoundAndThePatchHoldsOnlyUpright()
        {
            Treat(4);
            SymptomManager symptoms = Get<SymptomManager>("system");
            Assert.Equal("lupe", Get<WunderTool>("system").currentTool);
            Assert.Equal(1, symptoms.hiddenSymptomAmount);
            Vector3 at = Player.Find("patch-wound(Clone)").transform.position;
            HiddenObject hidden = Get<HiddenObject>("patch-wound(Clone)");
            string there = "mouse " + at.x + " " + at.y, elsewhere = "mouse -1 1.6";
            Play(there, "wait 0.03");
            // Detection grows while the lupe is over the wound and is back at 0 once it leaves,
            // with the wound still hidden. A further 0.3 seconds reveals it. Calling DetectObject
            // again keeps the hidden count at 0.
            Assert.True(hidden.detectionLevel > 0f);
            Play(elsewhere, "wait 0.1");
            Assert.Equal(0f, hidden.detectionLevel);
            Assert.Equal("hidden", Get<StatusManager>("patch-wound(Clone)").visibility);
            Play(there, "wait 0.3");
            Assert.Equal("visible", Get<StatusManager>("patch-wound(Clone)").visibility);
            Assert.Equal(0, symptoms.hiddenSymptomAmount);
            Play("call patch-wound(Clone) DetectObject");
            Assert.Equal(0, symptoms.hiddenSymptomAmount);

            // The patch dropped on the wound fails with the slap-failed sound, goes back to
            // unlocked and leaves the area empty. Pressing and holding it one second sticks it and
            // cures both the patch and the wound.
            Play("wait 1.5", "mouse -0.8 -0.5", "down", there, "up");
            Assert.True(Logged("[sound] slap-failed"));
            Assert.Equal("unlocked", State("patch(Clone)"));
            Assert.Empty(Player.Find("patch-area").GetComponent<AttachmentArea>().occupiedBy);
            Play("down", "wait 1", "up");
            Assert.True(Logged("patch-wound(Clone)/object-manager: success -> cured"));
            Assert.True(Logged("patch(Clone)/object-manager: success -> cured"));
        }

        [Fact]
        public void TheHandFeedsTheMouthWhereTheDeadlyPillKillsHangsQuestItemsOnTheChestAndPullsTheSplinter()
        {
            Treat(5);
            // The deadly pill at 1, 1.6, dropped on the mouth at 0, 1.2, sets wax to 0 and kills
            // the patient.
            Play("mouse 1 1.6", "down", "mouse 0 1.2", "up", "wait 0.5");
            Assert.True(Logged("[sound] patient-eating-deadly"));
            Assert.Equal(0f, Wax());
            Assert.True(Logged("[anim] patient 0 death"));

            // the retry at the same position, cured with the deadly pill left alone
            Play("wait 12", "click bell", "wait 8", "click glow-button", "wait 3");
            Assert.Equal(2, Count("Patient: 1_5"));
            // The tonic dropped away from the mouth goes back to unlocked; picked up again and
            // fed, it is eaten and cured.
            Play("mouse -0.2 1.6", "down", "mouse -3 0", "up");
            Assert.True(Logged("tonic(Clone)/object-manager: dropped -> unlocked"));
            Play("down", "mouse 0 1.2", "up");
            Assert.True(Logged("[sound] patient-eating-cured"));
            Assert.True(Logged("tonic(Clone)/object-manager: eaten -> cured"));

            AttachmentArea chest = Get<AttachmentArea>("chest-area");
            // The ring attaches to the chest, so the amulet dropped there stays unlocked. Moving
            // the ring away and clicking the amulet onto the chest locks the amulet. It is then
            // the chest's only occupant and can no longer be picked.
            Play("mouse 0.8 -0.5", "down", "mouse 0 0.2", "up");
            Assert.Equal("attached", State("ring(Clone)"));
            Play("mouse -0.8 -0.5", "down", "mouse 0 0.2", "up");
            Assert.Equal("unlocked", State("amulet(Clone)"));
            Play("mouse 0 0.3", "down", "mouse 2 -1", "up", "mouse 0 0.2", "down", "wait 0.1", "up");
            Assert.Equal("unlocked", State("ring(Clone)"));
            Assert.Equal("locked", State("amulet(Clone)"));
            Assert.Equal(new[] { Player.Find("amulet(Clone)") }, chest.occupiedBy);
            Assert.False(Get<PickableObject>("amulet(Clone)").isPickable);

            // A short drag leaves the splinter stuck. Dragging on to 0.8 pulls it, cures it and
            // empties the hand before release, and eight seconds later the position is 6.
            Play("mouse 0.2 1.6", "down", "mouse 0.5 1.6", "up");
            Assert.Equal("stuck", State("splinter-stick"));
            Play("down", "mouse 0.8 1.6", "wait 0.1");
            Assert.True(Logged("splinter(Clone)/object-manager: pulled -> cured"));
            Assert.Null(Get<WunderTool>("system").pickedObject);
            Play("up", "wait 8");
            Assert.Equal(6, Get<PatientManager>("system").currentPosition);
        }

        [Fact]
        public void AThornHurtsTheNeedleAndGoesWithItsWoundAndScratchingPopsTheNuggetsAndCuresTheCrust()
        {
            Treat(6);
            // obstacles[0] is the thorn on this wound, and a click on it costs more than 4.9 wax.
            // After the suture it is detached from the wound and destroyed within 1.5 seconds.
            // Unity's == null is true for a destroyed object.
            GameObject thorn = Get<NeedlePointManager>("thorn-wound(Clone)").obstacles[0];
            float wax = Wax();
            Play("mouse 0.2 1.2", "down", "up");
            Assert.True(Wax() < wax - 4.9f);
            Play(Suture6);
            Assert.Null(thorn.transform.parent);
            Play("wait 1.5");
            Assert.True(thorn == null);

            ScratchableObject crust = Get<ScratchableObject>("crust(Clone)");
            thorn = crust.transform.Find("thorn-obstacle(Clone)").gameObject;
            // Moving without pressing leaves both scratchables. A pressed stroke removes one and
            // frees the first nugget's rigidbody, while the second stays kinematic until the last
            // stroke cures the crust.
            Play("mouse -0.4 -0.5", "wait 0.1", "mouse -1.2 -0.5");
            Assert.Equal(2, crust.scratchables.Count);
            Play("down", "mouse -0.55 -0.5", "mouse -0.55 -0.8", "wait 0.1");
            Assert.Single(crust.scratchables);
            Assert.False(crust.nuggets[0].nuggetRB.isKinematic);
            Assert.True(crust.nuggets[1].nuggetRB.isKinematic);
            Play("mouse -0.25 -0.5", "wait 0.1", "up");
            Assert.True(Logged("crust(Clone)/object-manager: scratched -> cured"));
            Assert.False(crust.nuggets[1].nuggetRB.isKinematic);
            Play("wait 1.5");
            Assert.True(thorn == null);
        }

        [Fact]
        public void AChargedSlapPetrifiesTheThornsThatAClickThenSmashes()
        {
            Treat(6);
            Play(Suture6);
            Play("wait 1.5");
            GameObject thorn = Player.Find("crust(Clone)").transform.Find("thorn-obstacle(Clone)").gameObject;
            // After the suture the stone eye at 0.9, 1.6 is unlocked. A quick move from 3 to 1
            // slaps it, which cures it and petrifies the crust's thorn.
            Play("mouse 0.9 1.6", "wait 0.1");
            Assert.Equal("unlocked", State("stone-eye(Clone)"));
            Play("mouse 3 1.6", "mouse 1 1.6", "wait 0.1");
            Assert.True(Logged("stone-eye(Clone)/object-manager: slapped -> cured"));
            Assert.Equal("petrified", thorn.GetComponent<PlayMakerFSM>().ActiveStateName);
            // A click right away leaves the thorn petrified. After half a second another click
            // smashes it and turns its collider off, so the crust can be scratched across it.
            Play("mouse 0.15 -0.3", "down", "up");
            Assert.Equal("petrified", thorn.GetComponent<PlayMakerFSM>().ActiveStateName);
            Play("wait 0.5", "down", "up");
            Assert.Equal("smashed", thorn.GetComponent<PlayMakerFSM>().ActiveStateName);
            Assert.False(thorn.GetComponent<Collider2D>().enabled);
            Play("mouse -1.2 -0.5", "down", "mouse -0.55 -0.5", "mouse -0.25 -0.5", "wait 0.1", "up", "wait 1.5");
            Assert.True(Logged("crust(Clone)/object-manager: scratched -> cured"));
            Assert.True(thorn == null);
        }

        [Fact]
        public void TheWaxBombSpawnsDropsThatTheToolCollectsOnceTheyAreSet()
        {
            Treat(1);
            // After 20 seconds the wax bomb spawns three drops. Sweeping over them at once
            // collects nothing, since all three remain. After 1.2 seconds the same sweep collects
            // all three for more than 13 wax, and 1.5 seconds later none is left.
            Play("wait 20", "call system TriggerWaxBomb", "mouse -4 1", "mouse 0 0");
            Assert.Equal(3, Object.FindObjectsOfType<WaxBehaviour>().Length);
            float wax = Wax();
            Play("wait 1.2", "mouse -4 1", "wait 0.1");
            Assert.Equal(3, Count("[anim] wax 0 cured"));
            Assert.True(Wax() > wax + 13f);
            Play("wait 1.5");
            Assert.Empty(Object.FindObjectsOfType<WaxBehaviour>());
        }
    }
}
