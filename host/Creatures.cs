// The scene objects and prefabs for the creature symptoms (leeches, mosquitoes, spider, eel, gambler eyes, ghost head, click-spam).
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Wunderdoktor.Host
{
    public static partial class Scene
    {
        /// <summary>
        /// Builds the spider table's landing and control points and the save trigger first, outside
        /// the asset build. Everything between the two BuildingAssets settings is a Symptom prefab.
        /// Each builder adds components first, then edits the PlayMakerFSM the symptom already
        /// carries: inserting actions into existing states, adding states, and adding transitions
        /// by state name.
        /// </summary>
        static void Creatures()
        {
            // the table where the spiders land, with the control point of each jump above it
            for (int i = 1; i <= 4; i++) { Obj("jump-point-" + i, 1.5f + i, -3.5f); Obj("jump-bezier-" + i, 1f + i, 2.5f); }
            // The same ID the ghost jewel's cured action passes to PatientManager.SpecialEvent
            // further down.
            Manager<SavegameSystem>().persistentTriggers.Add(new SavegameSystem.PersistentTrigger { triggerID = "ghosthead-acquired" });
            // Stays on until the matching reset at the end of the method, so the leech template
            // below is built inside this span too.
            Engine.BuildingAssets = true;

            // the nest drops a leech every 1.5 s while unlocked; a click with the hand pulls it off
            GameObject leech = Obj("leech", 0f, 0f, null, typeof(Rigidbody2D));
            // The leech is a template kept in the scene. The nest copies it with
            // Object.Instantiate at the nest's own position and no rotation.
            Skel(leech, Anim("spawn-1", 3f), Anim("spawn-2", 3f));
            Circle<Collider2D>(leech, 0.2f);
            leech.AddComponent<LeechScript>();
            Symptom("leech-nest", "MOUSE DOWN", f => Object.Instantiate(leech, f.transform.position, Quaternion.identity), go =>
            {
                // With a 1.5 s finish time and the FINISHED self-transition on the next line,
                // unlocked re-enters itself every 1.5 s. This repeats for as long as no other
                // event moves the nest out of that state.
                Creature(go, 0.2f).states.Find(s => s.name == "unlocked").finishAfter = 1.5f;
                go.GetComponent<PlayMakerFSM>().AddTransition("unlocked", "FINISHED", "unlocked");
            });

            // an egg that hatches into a mosquito flying to a free slot; eggs and mosquitoes are squashed by a click
            Symptom("mosquito", "MOUSE DOWN", f => f.GetComponent<MosquitoScript>().UnlockMosquito(), go =>
            {
                // The "hatched" name in the hatch animation's entry is the same name as the event
                // that moves unlocked to the hatched state below.
                PlayMakerFSM fsm = Creature(go, 0.15f, Anim("hatch", 1f, "0.8:hatched"), Anim("path-1", 2f), Anim("path-2", 2f));
                go.AddComponent<SpineAnimationSystem>();
                go.AddComponent<AmbientSoundManager>().ambientSound = "mosquito-buzz";
                // Needs go to already carry a RenderedParts with at least one entry; the first one
                // is taken as the egg's renderer.
                Add<MosquitoScript>(go, m => { m.mosquitoPaths.AddRange(new[] { "path-1", "path-2" }); m.eggRenderer = go.GetComponent<RenderedParts>().gameObjects[0].GetComponent<Renderer>(); });
                // Appended to whichever state is first in the list, so LockMosquito runs after
                // that state's existing actions.
                fsm.states[0].actions.Add(f => f.GetComponent<MosquitoScript>().LockMosquito());
                // Inserted at index 0 so CureMosquito runs before the cured state's existing
                // actions.
                fsm.states.Find(s => s.name == "cured").actions.Insert(0, f => f.GetComponent<MosquitoScript>().CureMosquito());
                // A hatched mosquito goes to cured on a click. The transition is added here, not
                // by Symptom's event argument.
                fsm.AddState("hatched").AddTransition("unlocked", "hatched", "hatched").AddTransition("hatched", "MOUSE DOWN", "cured");
            });

            // the spider jumps to the table; squashed there, every other one is to be burned in the oven
            Symptom("spider", "squashed", null, go =>
            {
                PlayMakerFSM fsm = Creature(go, 0.2f, Anim("dead", 1f));
                var status = go.GetComponent<StatusManager>();
                // The spider plays "dead" and stays in the scene, because it may still have to be
                // picked and burned.
                status.curedEffect = CuredEffect.Animation; status.curedAnimation = "dead"; status.destroyAfterCured = false;
                go.AddComponent<AmbientSoundManager>().ambientSound = "spider-walking";
                Add<SpiderScript>(go, s => { s.objectManagerFSM = fsm; s.spineAnimationSystem = go.AddComponent<SpineAnimationSystem>(); s.hitboxObject = go; });
                go.AddComponent<BurnableCheck>().type = "spider";
                // The only area named is "oven", with snap on.
                Pickable(go, "oven");
                PlayMakerFSM.State cured = fsm.states.Find(s => s.name == "cured");
                // SpiderCured runs first in cured and ShouldIBeBurnable runs last. Cured has
                // exactly two exits: "not-burnable" leads to dying and then despawned, and
                // "burnable" leads to the burnable state.
                cured.actions.Insert(0, f => f.GetComponent<SpiderScript>().SpiderCured());
                cured.actions.Add(f => f.GetComponent<BurnableCheck>().ShouldIBeBurnable());
                // Put ahead of every existing transition instead of being appended by
                // AddTransition; "unlock" from any state leads to the unlock state.
                fsm.transitions.Insert(0, new PlayMakerFSM.Transition { from = "*", eventName = "unlock", to = "unlock" });
                // Trace of a click: unlock runs StartSpider and finishes at once into unlocked.
                // MOUSE DOWN goes to check. A true TestIfCurable sends squashed and leads to
                // cured, while false sends missed and returns to unlocked. A burnable spider can
                // be picked, dropped back to burnable, or attached, which calls ObjectBurned.
                // "burned" from any state despawns it.
                fsm.AddState("unlock", f => f.GetComponent<SpiderScript>().StartSpider(), 0f).AddState("dying", null, 1f)
                    .AddState("check", f => f.SendEvent(f.GetComponent<SpiderScript>().TestIfCurable() ? "squashed" : "missed"))
                    .AddState("burnable", f => { f.GetComponent<StatusManager>().MakeBurnable(); f.GetComponent<PickableObject>().SetPickable(false); })
                    .AddState("picked").AddState("attached", f => OvenManager.instance.ObjectBurned())
                    .AddTransition("unlock", "FINISHED", "unlocked").AddTransition("unlocked", "MOUSE DOWN", "check")
                    .AddTransition("check", "squashed", "cured").AddTransition("check", "missed", "unlocked")
                    .AddTransition("cured", "not-burnable", "dying").AddTransition("dying", "FINISHED", "despawned").AddTransition("cured", "burnable", "burnable")
                    .AddTransition("burnable", "picked", "picked").AddTransition("picked", "dropped", "burnable").AddTransition("picked", "attached", "attached")
                    .AddTransition("*", "burned", "despawned");
            });

            // the eel: the hand at its lure makes it bite (the head snaps there 0.3 s later); while it bites, its pearl can be taken
            Symptom("eel-pearl", "MOUSE DOWN", null, go => Creature(go, 0.15f));
            Symptom("eel", "unlock", f => f.GetComponent<EelScript>().StartEel(), go =>
            {
                // A radius of 0 gives the eel's body no collider. Only the lure and head children
                // below get one.
                PlayMakerFSM fsm = Creature(go, 0f, Anim("start", 1f), Anim("idle", 2f), Anim("bite", 1.5f));
                var eel = go.AddComponent<EelScript>();
                // The lure and the head share the same local position, so the jaws close exactly
                // where the lure was touched.
                GameObject lure = Obj("eel-lure", 0f, 0.8f, go), head = Obj("eel-head", 0f, 0.8f, go);
                (eel.lureCollider = Circle<Collider2D>(lure, 0.2f)).enabled = false;
                // Starts off. The lure FSM turns it on in snap and off again in idle.
                Circle<Collider2D>(head, 0.25f).enabled = false;
                // The two monitors share one EelScript and differ only in hitboxType: "damage" for
                // the head and "lure" for the lure.
                Add<EelTriggerMonitor>(head, m => { m.eelScript = eel; m.hitboxType = "damage"; });
                Add<EelTriggerMonitor>(lure, m => { m.eelScript = eel; m.hitboxType = "lure"; });
                // Reaches the sibling head through the lure's parent. This holds only while the
                // lure is a direct child of the eel object that also holds "eel-head".
                Func<PlayMakerFSM, Collider2D> jaws = f => f.transform.parent.Find("eel-head").GetComponent<Collider2D>();
                // The jaws stay open for 0.6 s in snap. Idle closes them again on entry.
                Add<PlayMakerFSM>(lure, f => f.FsmName = "lure").AddState("idle", f => jaws(f).enabled = false).AddState("snap", f => jaws(f).enabled = true, 0.6f)
                    .AddState("lured", f =>
                    {
                        // Fetched from the parent because the FSM runs on the lure, not on the
                        // eel.
                        EelScript e = f.transform.parent.GetComponent<EelScript>();
                        // Any trigger not made by the hand goes straight back to idle. The return
                        // skips the bite steps.
                        if (f.GetComponent<EelTriggerMonitor>().triggeredBy != "hand") { f.SendEvent("ignore"); return; }
                        // Nothing in this FSM turns the lure collider back on after a bite.
                        e.lureCollider.enabled = false;
                        e.EelBite();
                    }, 0.3f)
                    .AddTransition("idle", "TRIGGER ENTER 2D", "lured").AddTransition("lured", "ignore", "idle")
                    .AddTransition("lured", "FINISHED", "snap").AddTransition("snap", "FINISHED", "idle");
                // EelCured runs before the cured state's existing actions.
                fsm.states.Find(s => s.name == "cured").actions.Insert(0, f => f.GetComponent<EelScript>().EelCured());
            });

            // three eyes, one golden, shuffled three rounds; each eye is clicked
            Symptom("gambler-eyes", "cured", f => f.GetComponent<GamblerEyes>().StartGamblerEyes(), go =>
            {
                Creature(go, 0f);
                var eyes = go.AddComponent<GamblerEyes>();
                // One end-position triple per shuffle animation. i runs 0 to 5 and gives
                // shuffle-1-a, shuffle-1-b, shuffle-2-a and so on; for example, i = 3 gives
                // "shuffle-2-b" with ends {2, 1, 3}.
                int[][] ends = { new[] { 2, 3, 1 }, new[] { 3, 1, 2 }, new[] { 1, 3, 2 }, new[] { 2, 1, 3 }, new[] { 3, 2, 1 }, new[] { 2, 3, 1 } };
                for (int i = 0; i < 6; i++) eyes.gamblerAnimations.Add(new GamblerEyes.GamblerAnimation { animation = "shuffle-" + (i / 2 + 1) + "-" + "ab"[i % 2], endPositions = { ends[i][0], ends[i][1], ends[i][2] } });
                // The eyes sit at x = -0.8, 0 and 0.8. A click passes the pressed eye's own
                // collider to GamblerEyes on the parent.
                for (int i = 1; i <= 3; i++)
                    eyes.eyes.Add(new GamblerEyes.GamblerEye { coll = Button(Obj("gambler-eye-" + i, 0.8f * i - 1.6f, 0f, go), 0.3f, f => f.transform.parent.GetComponent<GamblerEyes>().EyePressed(f.GetComponent<Collider2D>())) });
            });

            // the ghost head: its pearls pressed in the code 2,1,3,1 open the socket; the jewel dropped in it is placed
            Symptom("ghosthead", "gem-placed", f => f.GetComponent<GhostHead>().UnlockSymptom(true), go =>
            {
                Creature(go, 0.3f);
                var status = go.GetComponent<StatusManager>();
                // Once cured, the head keeps looping "idle-blinking" in place and keeps its
                // colliders, with no particles.
                status.curedEffect = CuredEffect.Animation; status.curedAnimation = "idle-blinking"; status.curedAnimationIsLooping = true;
                status.destroyAfterCured = status.disableCollidersOnCured = status.particlesOnCured = false;
                // No area names are passed, so the head's wanted-area list stays empty.
                Pickable(go);
                var head = go.AddComponent<GhostHead>();
                for (int i = 1; i <= 3; i++)
                {
                    // A per-iteration copy; without it, every pearl's lambda would share the loop
                    // variable and see its final value.
                    int id = i;
                    // The pearls sit at (-0.5, -0.7), (0, -0.6) and (0.5, -0.7): y = -0.6 - 0.1 ×
                    // (i % 2) lowers the odd ones.
                    head.pearlColliders.Add(Button(Obj("pearl-" + i, 0.5f * i - 1f, -0.6f - 0.1f * (i % 2), go), 0.15f, f => f.transform.parent.GetComponent<GhostHead>().ClickPearl(id)));
                    // Index i - 1 is the collider added just before; every pearl starts disabled.
                    head.pearlColliders[i - 1].enabled = false;
                }
                GameObject socket = Obj("jewel-socket", 0f, 0.5f, go);
                socket.tag = "attachmentArea";
                Circle<Collider2D>(socket, 0.2f);
                // Starts disabled. Its parentObjectFSM is the head's FSM, which the jewel's cured
                // action sends "gem-placed" to.
                head.socketArea = Add<AttachmentArea>(socket, a => { a.areaName = "jewel-socket"; a.areaIsEnabled = false; a.parentObjectFSM = go.GetComponent<PlayMakerFSM>(); });
            });
            // Unlocking the jewel calls SetPickable(false).
            Symptom("ghostjewel", "attached", f => f.GetComponent<PickableObject>().SetPickable(false), go =>
            {
                PlayMakerFSM fsm = Creature(go, 0.15f);
                var status = go.GetComponent<StatusManager>();
                // The jewel fades out when cured but is not destroyed.
                status.curedEffect = CuredEffect.FadeOut; status.destroyAfterCured = false;
                Pickable(go, "jewel-socket");
                fsm.states.Find(s => s.name == "cured").actions.Insert(0, f =>
                {
                    PatientManager.instance.SpecialEvent("ghosthead-acquired");
                    // Goes from the jewel's area to that area's parentObjectFSM, which is the
                    // head's FSM, and sends "gem-placed", the event the head was built with.
                    f.GetComponent<PickableObject>().attachmentArea.GetComponent<AttachmentArea>().parentObjectFSM.SendEvent("gem-placed");
                });
                // Picked can only drop the jewel back to unlocked or attach it, and attaching goes
                // straight to cured.
                fsm.AddState("picked").AddTransition("*", "picked", "picked").AddTransition("picked", "dropped", "unlocked").AddTransition("picked", "attached", "cured");
            });

            // clicked through its three stages
            Symptom("click-spam", "cured", null, go =>
            {
                PlayMakerFSM fsm = Creature(go, 0.2f);
                Add<ClickSpam>(go, c =>
                {
                    c.skel = go.GetComponent<Spine.Unity.SkeletonAnimation>(); c.objectManager = fsm; c.clickAnimation = "clicked"; c.clickSound = "click-spam-click";
                    // Stage 1 has no animation or sound of its own; only stages 2 and 3 play
                    // "stage-N" with the grow sound.
                    c.stages.Add(new ClickSpam.ClickSpamStage { stageID = 1, clicksToNextStage = "2/3" });
                    c.stages.Add(new ClickSpam.ClickSpamStage { stageID = 2, clicksToNextStage = "3/4", animationToPlay = "stage-2", soundToPlay = "click-spam-grow" });
                    c.stages.Add(new ClickSpam.ClickSpamStage { stageID = 3, clicksToNextStage = "2/2", animationToPlay = "stage-3", soundToPlay = "click-spam-grow" });
                });
                // The MOUSE DOWN self-transition re-enters clicked, so each click runs Click once.
                // The state is left only on "cured".
                fsm.AddState("clicked", f => f.GetComponent<ClickSpam>().Click())
                    .AddTransition("unlocked", "MOUSE DOWN", "clicked").AddTransition("clicked", "MOUSE DOWN", "clicked").AddTransition("clicked", "cured", "cured");
            });
            Engine.BuildingAssets = false;
        }

        // The hand is the creature's tool; a collider of that radius (none at 0) and a skeleton with the animations given.
        static PlayMakerFSM Creature(GameObject go, float radius, params (string, float, string[])[] animations)
        {
            // Every creature built through this helper needs the hand.
            go.GetComponent<StatusManager>().toolNeeded = "hand";
            // Any radius of 0 or less adds no collider.
            if (radius > 0f) Circle<Collider2D>(go, radius);
            Skel(go, animations);
            // Returns the FSM that go already carries; this helper adds none.
            return go.GetComponent<PlayMakerFSM>();
        }

        // The hand can pick it once set pickable and pin it in the areas named.
        static void Pickable(GameObject go, params string[] areas)
        {
            // Kinematic, so the body does not fall under gravity on its own.
            go.AddComponent<Rigidbody2D>().isKinematic = true;
            Add<PickableObject>(go, p =>
            {
                p.hyperlink = go.AddComponent<Hyperlink>();
                // Every named area snaps. With no names given, the list stays empty.
                foreach (string area in areas) p.attachmentAreas.Add(new PickableObject.WantedAttachmentArea { areaName = area, snap = true });
            });
        }
    }
}
