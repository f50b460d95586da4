// The scene objects and prefabs for the challenge symptoms (instrument, ghosts, poison, cure effects, edible and IK challenges, bird letter).
using System;
using UnityEngine;

namespace Wunderdoktor.Host
{
    public static partial class Scene
    {
        static void Challenges()
        {
            // the ghosts' manager (the scarer haunts a head and a torso slot) and the slots the poison's pearls drip from
            Add<GhostManager>(system).ghosts.Add(new GhostManager.Ghost
            {
                ghostType = "scarer", ghostWaitMin = 3f, ghostWaitMax = 4f, amountOfActions = 1,
                attachmentSlots = { GameObject.Find("slot-head-4").GetComponent<SymptomAttachmentSlot>(), GameObject.Find("slot-torso-1").GetComponent<SymptomAttachmentSlot>() },
            });
            var poison = Manager<PoisonManager>();
            foreach (string slot in new[] { "slot-head-1", "slot-head-3", "slot-torso-2", "slot-torso-4" }) poison.attachmentSlots.Add(GameObject.Find(slot).transform);

            // the IK puppet: per limb a handle the hand grabs (its rope, its anchor bone on the patient, its anchor at the limb's end)
            // and the target that the ledger's pose asks for; the puppet shows the pose
            var ik = Manager<IKManager>();
            Manager<PuppetManager>().skelAnim = Skel(Obj("puppet", -3.5f, 2.5f));
            string[] limbs = { "arm-left", "arm-right", "head" };
            GameObject[] targets = { ik.armLeftTarget, ik.armRightTarget, ik.headTarget };
            Vector2[] handles = { new Vector2(-1.6f, -0.5f), new Vector2(1.6f, -0.5f), new Vector2(0f, 2.2f) }, bones = { new Vector2(-0.8f, 1f), new Vector2(0.8f, 1f), new Vector2(0f, 1.4f) },
                poses = { new Vector2(-2.2f, 2.2f), new Vector2(2.2f, 2.2f), new Vector2(-1.2f, 2.8f) };
            for (int i = 0; i < 3; i++)
            {
                string anchor = i < 2 ? "anchor-" + limbs[i].Substring(4) + "-arm" : "anchor-head";
                GameObject handle = Obj("ik-handle-" + limbs[i], handles[i].x, handles[i].y);
                var handler = Add<PuppetHandler>(handle, h =>
                {
                    h.anchorBone = Add<PlayMakerFSM>(Obj("ik-bone-" + limbs[i], bones[i].x, bones[i].y), f => f.FsmName = "anchor").gameObject;
                    (h.grabCollider = Circle<Collider2D>(handle, 0.3f)).enabled = false;
                    (h.anchorCollider = Circle<Collider2D>(Obj(anchor, 0f, 0f, handle), 0.2f)).enabled = false;
                    h.targetCollider = targets[i].GetComponent<Collider2D>();
                    h.ikRopeSkel = Skel(Obj("ik-rope-" + limbs[i], handles[i].x, 4f));
                });
                handle.AddComponent<Spine.Unity.SkeletonUtilityBone>();
                Add<PlayMakerFSM>(handle, f => f.FsmName = "grab").AddState("out", f => f.GetComponent<PuppetHandler>().mouseOver = false)
                    .AddState("over", f => f.GetComponent<PuppetHandler>().mouseOver = true).AddTransition("*", "MOUSE ENTER", "over").AddTransition("*", "MOUSE EXIT", "out");
                Add<IKTarget>(targets[i], t => t.wantedAnchor = anchor);
                (i == 0 ? ik.armLeftChallenges : i == 1 ? ik.armRightChallenges : ik.headChallenges).Add(new IKManager.IKChallenge { animation = limbs[i] + "-1", targetPosition = poses[i] });
                if (i == 0) ik.armLeftHandler = handler; else if (i == 1) ik.armRightHandler = handler; else ik.headHandler = handler;
            }

            // the bird flies in (in a helmet in act 4) with the newspaper letter; the letter, clicked, opens its overlay
            var bird = Manager<BirdManager>();
            GameObject birdGO = Obj("bird", 4f, 2f);
            bird.skelAnim = Skel(birdGO, Anim("enter", 2f, "1.6:switchtofront"), Anim("enter-helm", 2f, "1.6:switchtofront"), Anim("exit", 2f, "0.3:switchtoback"), Anim("exit-helm", 2f, "0.3:switchtoback"));
            GameObject letter = Obj("bird-letter", 0f, -0.4f, birdGO, typeof(SpriteRenderer));
            bird.letterRend = letter.GetComponent<Renderer>();
            bird.beakRend = Obj("bird-beak", 0.3f, -0.2f, birdGO, typeof(SpriteRenderer)).GetComponent<Renderer>();
            (bird.coll = Circle<Collider2D>(letter, 0.4f)).enabled = false;
            bird.button = Add<OverlayButton>(letter);
            Add<Hyperlink>(letter, h => h.methodName = "ClickOverlayButton");
            Engine.BuildingAssets = true;

            // the pollen nose: four keys; stein plays a song of them until the player plays it back, which cures it;
            // a "Music" block's symptom, unlocked, has it ask for another song and is cured by that one (two rounds: recipe 4_1 has one Music block)
            Symptom("pollen-nose", "cured", f => f.GetComponent<InstrumentManager>().StartInstrument(), go =>
            {
                var status = go.GetComponent<StatusManager>();
                status.toolNeeded = "hand";
                status.curedEffect = CuredEffect.Animation; status.curedAnimation = "idle-cured"; status.curedAnimationTrack = 1;
                status.destroyAfterCured = status.disableCollidersOnCured = false;
                var instrument = Add<InstrumentManager>(go, i => { i.instrumentSkel = Skel(go); i.objectManagerFSM = go.GetComponent<PlayMakerFSM>(); i.curedSound = "instrument-cured"; i.initialRounds = 2; });
                for (int id = 1; id <= 4; id++)
                {
                    GameObject key = Obj("pollen-key-" + id, 0.4f * id - 1f, -0.5f, go);
                    Circle<Collider2D>(key, 0.15f);
                    Add<Hyperlink>(key, h => { h.methodName = "ClickOnButton"; h.isActive = false; });
                    instrument.allNotes.Add(new InstrumentManager.MusicNote { id = id, soundString = "instruments-pollen-nose-" + "cegb"[id - 1], button = Add<InstrumentButton>(key, b => { b.buttonID = id; b.instrumentManager = instrument; }) });
                }
                foreach (string song in new[] { "1324", "4213", "2431" })
                {
                    var s = new InstrumentManager.Song();
                    foreach (char note in song) s.song.Add(new InstrumentManager.SongNote { noteID = note - '0' });
                    instrument.songs.Add(s);
                }
            });
            Symptom("special/music-symptom", "cured", f => BlockManager.instance.UnlockMusicSymptom(f.gameObject, f.FsmVariables.GetFsmString("instrument").Value));

            // the scarer ghost haunts and scares the patient; the first block cured after it came counts as its own,
            // the next one banishes it: a second later it is stunned, and a slap of the charged hand cures it
            Symptom("ghost-scarer", "slapped", f => { GhostManager.instance.StartGhost(f.gameObject, "scarer", f.GetComponent<SlapSymptom>()); BlockManager.instance.StartBlocksCuredChallenge(f.gameObject, 1); }, go =>
            {
                go.GetComponent<StatusManager>().toolNeeded = "hand";
                Circle<Collider2D>(go, 0.3f);
                var skel = Skel(go, Anim("action-1", 2f, "0.2:appear", "0.8:scarer", "1.8:disappear"));
                skel.skeletonDataAsset.AddSlot("ghost", "ghost");
                go.AddComponent<SpineSlotFader>();
                PlayMakerFSM fsm = Add<SlapSymptom>(go, s => { s.objectManager = go.GetComponent<PlayMakerFSM>(); s.skelAnim = skel; s.isActive = false; }).objectManager;
                fsm.states[0].actions.Add(f => { GhostManager.instance.StopGhost("scarer", false); BlockManager.instance.StopBlocksCuredChallenge(f.gameObject); });
                fsm.AddState("banished", f => { GhostManager.instance.StopGhost("scarer", true); WunderTool.instance.WundertoolSwitch("hand"); })
                    .AddTransition("unlocked", "blocks-cured", "banished").AddTransition("banished", "slapped", "cured");
            });

            // the poison boil, unlocked, poisons the patient: pearls drip from the slots until a click of the hand pops it
            poison.poisonPearl = Obj("poison-pearl", 0f, 0f, null, typeof(SpriteRenderer));
            Add<PlayMakerFSM>(poison.poisonPearl, f => f.FsmName = "pearl").AddState("drip", null, 1.5f).AddState("dripped", f => UnityEngine.Object.Destroy(f.gameObject))
                .AddTransition("drip", "FINISHED", "dripped");
            Symptom("poison-boil", "MOUSE DOWN", f => PoisonManager.instance.StartPoison(), go =>
            {
                go.GetComponent<StatusManager>().toolNeeded = "hand";
                Circle<Collider2D>(go, 0.3f);
                go.GetComponent<PlayMakerFSM>().states.Find(s => s.name == "cured").actions.Insert(0, f => PoisonManager.instance.StopPoison());
            });

            // boils that go, when a click of the hand cures them, in each of the ways a cured symptom can go
            foreach (CuredEffect effect in Enum.GetValues(typeof(CuredEffect)))
                Symptom("boil-" + new[] { "fade", "explode", "animate", "destroy" }[(int)effect], "MOUSE DOWN", null, go =>
                {
                    var status = go.GetComponent<StatusManager>();
                    status.toolNeeded = "hand";
                    status.curedEffect = effect;
                    status.curedAnimation = "popped";
                    Circle<Collider2D>(go, 0.2f);
                    Skel(go, Anim("popped", 0.5f));
                    if (effect == CuredEffect.Explode) { go.AddComponent<Destructible2D.D2dDestructible>(); go.AddComponent<ExplodingObject>(); }
                });

            // the edible challenge: unlocked, the ledger comes out with the page of the pill that cures; read, the oven drops pills;
            // the right one fed to the patient cures the challenge, a wrong one costs wax
            Symptom("special/edible-challenge", "cured", f => EdibleManager.instance.waitingForUnlock = false, go => go.GetComponent<StatusManager>().toolNeeded = "hand");
            OvenItem("pill", null, go => { go.GetComponent<StatusManager>().isEdible = true; Skel(go); }).GetComponent<PlayMakerFSM>()
                .AddState("eaten", null, 0.2f).AddTransition("*", "eaten", "eaten").AddTransition("eaten", "FINISHED", "despawned");

            // the IK challenge: unlocked, the ledger comes out with the pose; read, the handles can be grabbed
            Symptom("special/ik-challenge", "cured", f => IKManager.instance.waitingForUnlock = false, go => go.GetComponent<StatusManager>().toolNeeded = "hand");

            // the bird's symptom: unlocked, the bird comes; cured when its letter is closed
            Symptom("special/bird-symptom", "cured", f => BirdManager.instance.waitingForUnlock = false);

            Engine.BuildingAssets = false;
        }
    }
}
