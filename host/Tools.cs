// The scene objects and prefabs for the tools (needle, scalpel, lupe, hand, patch, splinter, scratching, slap, obstacles, wax drops).
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Wunderdoktor.Host
{
    public static partial class Scene
    {
        static void Tools()
        {
            // the tool's parts: the scalpel (its trail, and its edge that obstacles hurt), the lupe, the scratcher, the slapper
            GameObject tool = Manager<WunderTool>().wundertool;
            GameObject scalpel = Obj("scalpel", 0f, 0f, tool), edge = Obj("scalpel-edge", 0f, 0f, scalpel, typeof(ScalpelObstacleCollider));
            Add<ScalpelCollider>(scalpel, s =>
            {
                s.trailRenderer = Add<TrailRenderer>(scalpel, t => t.time = 0f);
                (s.sliceCollider = Circle<Collider2D>(scalpel, 0.1f)).enabled = false;
                (s.obstacleCollider = Circle<Collider2D>(edge, 0.1f)).enabled = false;
            });
            GameObject lupe = Obj("lupe", 0f, 0f, tool), scratcher = Obj("scratcher", 0f, 0f, tool), slapper = Obj("slapper", 0f, 0f, tool, typeof(SlapScript));
            Circle<Collider2D>(lupe, 0.3f);
            Engine.BuildingAssets = true;
            GameObject ghost = Particles("ghostly-particles");
            Engine.BuildingAssets = false;
            Add<LupeDetection>(lupe, l => { l.ghostlyParticleEffect = ghost; l.lupeMaskMaterial = new Material(); });
            scratcher.tag = "scratcher";
            Circle<Collider2D>(scratcher, 0.15f);
            Circle<Collider2D>(slapper, 0.2f);
            foreach (GameObject part in new[] { scalpel, edge, lupe, scratcher, slapper }) part.layer = 2;

            // the patient's chest, where the hand hangs things on the patient while it is in
            GameObject chest = Obj("chest-area", 0f, 1.3f, GameObject.Find("patient"), typeof(SpriteRenderer), typeof(SpriteFader));
            chest.tag = "attachmentArea";
            Circle<Collider2D>(chest, 0.35f);
            Manager<BlockManager>().persistentAttachmentAreas.Add(Add<AttachmentArea>(chest, a => a.areaName = "chest"));

            // the wax bomb: drops that wait along their path for the tool's wax collector
            var wax = Manager<WaxManager>();
            wax.spawnPoint = Obj("wax-spawn", -4f, 1f).transform;
            wax.pathAnimations.AddRange(new[] { "path-1", "path-2", "path-3" });
            Engine.BuildingAssets = true;
            GameObject drop = Obj("wax", 0f, 0f, wax.waxPrefab = new GameObject("wax-drop"));
            Circle<Collider2D>(drop, 0.2f);
            Add<WaxBehaviour>(drop, w => { w.skelAnim = Skel(drop, Anim("path-1", 5f), Anim("path-2", 5f), Anim("path-3", 5f)); w.rend = drop.GetComponent<Renderer>(); w.collectParticle = Particles("wax-particles").transform; });

            // a thorn: hurts the needle, the scalpel and a carried splinter; petrified by a broadcast, then smashed by a click
            GameObject thorn = new GameObject("thorn-obstacle");
            thorn.tag = "obstacle";
            Circle<Collider2D>(thorn, 0.12f);
            Add<ObstacleScript>(thorn, o => { o.skel = Skel(thorn); o.idleAnimation = "idle"; o.afterPetrificationAnimation = "petrified"; });
            Add<Hyperlink>(thorn, h => { h.isActive = false; h.methodName = "ClickOnObstacle"; });
            Add<PlayMakerFSM>(thorn, f => f.FsmName = "object-manager").AddState("idle").AddState("petrified", f => f.GetComponent<ObstacleScript>().PetrifyObstacle(true))
                .AddState("smashed", f => { f.GetComponent<ObstacleScript>().SpawnDestroyCloud(true); f.GetComponent<Collider2D>().enabled = f.GetComponent<Renderer>().enabled = false; })
                .AddTransition("idle", "petrify", "petrified").AddTransition("petrified", "clicked", "smashed");

            // scalpel: a boil with three slice points (and a thorn above them)
            Symptom("boil", "sliced", null, go =>
            {
                go.GetComponent<StatusManager>().toolNeeded = "scalpel";
                var manager = go.AddComponent<SlicePointManager>();
                for (int i = 1; i <= 3; i++)
                {
                    GameObject point = Obj("slice-point-" + i, -0.6f + 0.3f * i, 0f, go);
                    point.tag = "slicePoint";
                    Circle<Collider2D>(point, 0.1f);
                    manager.slicePoints.Add(Add<SlicePoint>(point, p => p.sliceID = i));
                }
                Thorn(go, thorn, 0f, 0.4f);
            });

            // needle: a wound with a thorn beside its stitches, which goes when it is sutured
            Symptom("thorn-wound", "sutured", f => f.GetComponent<NeedlePointManager>().UnlockSymptom(),
                go => Stitches(go).obstaclePlaceholders.Add(Thorn(go, thorn, 0f, -0.4f)));

            // lupe and patch: a wound that may be hidden, with an area where a patch is checked for its angle
            Symptom("patch-wound", "success", f => f.gameObject.GetComponentInChildren<AttachmentArea>().areaIsEnabled = true, go =>
            {
                go.GetComponent<StatusManager>().toolNeeded = "hand";
                var hidden = go.AddComponent<HiddenObject>();
                GameObject detection = Obj("detection", 0f, 0f, go), area = Obj("patch-area", 0f, 0f, go);
                Circle<Collider2D>(detection, 0.2f);
                Add<DetectionCollider>(detection, d => { d.hiddenObject = hidden; d.statusManager = go.GetComponent<StatusManager>(); });
                area.tag = "attachmentArea";
                Circle<Collider2D>(area, 0.2f);
                Add<AttachmentArea>(area, a => { a.areaName = "patch"; a.areaIsEnabled = false; a.parentObjectFSM = go.GetComponent<PlayMakerFSM>(); });
            });
            Symptom("patch", "success", f => f.GetComponent<PickableObject>().SetPickable(false), go =>
            {
                PlayMakerFSM fsm = Item(go, 0.15f, p => { p.rotationSpeed = 60f; p.attachmentAreas.Add(new PickableObject.WantedAttachmentArea { areaName = "patch", snap = true, dontSnapRotate = true }); });
                Add<PatchScript>(go, s => { s.objectManager = fsm; s.pickableObject = go.GetComponent<PickableObject>(); s.rbody = go.GetComponent<Rigidbody2D>(); s.coll = go.GetComponent<Collider2D>(); });
                fsm.AddState("attached", f => f.GetComponent<PatchScript>().CheckPatch()).AddTransition("picked", "attached", "attached")
                    .AddTransition("attached", "success", "cured").AddTransition("attached", "failure", "unlocked");
            });

            // hand: a tonic and a pill for the mouth (the deadly pill is no cure, so it may stay; eaten, it runs its special event),
            // quest items for the chest (the right one locks)
            foreach (string name in new[] { "tonic", "pill-deadly" })
                Symptom(name, "eaten", f => f.GetComponent<PickableObject>().SetPickable(false), go =>
                {
                    StatusManager status = go.GetComponent<StatusManager>();
                    status.isEdible = true;
                    status.isPersistent = name == "pill-deadly";
                    PlayMakerFSM fsm = Item(go, 0.12f, p => p.isAttachable = false).AddTransition("picked", "eaten", "cured");
                    if (status.isPersistent) fsm.states.Find(s => s.name == "cured").actions.Add(f => PatientManager.instance.SpecialEvent(name));
                });
            foreach (var (name, act) in new[] { ("amulet", 1), ("ring", 2) })
                Symptom(name, "cured", f => f.GetComponent<PickableObject>().SetPickable(false), go =>
                {
                    go.GetComponent<StatusManager>().isPersistent = true;
                    GameObject hook = Obj("hook", 0f, 0.1f, go);
                    Circle<Collider2D>(hook, 0.05f);
                    PlayMakerFSM fsm = Item(go, 0.15f, p =>
                    {
                        p.correctQuestAct = act; p.correctQuestPos = 5;
                        p.useProxyAttacher = Add<ProxyAttacher>(hook, a => a.p = p);
                        p.attachmentAreas.Add(new PickableObject.WantedAttachmentArea { areaName = "chest", snap = true });
                    });
                    fsm.states[0].actions.Add(f => f.GetComponent<PickableObject>().SetUnpickable());
                    fsm.AddState("attached", f => f.GetComponent<PickableObject>().TestIfRightQuestItem()).AddTransition("picked", "attached", "attached");
                });

            // splinter: its stick, pulled with the hand to the end of its slide
            Symptom("splinter", "pulled", f => f.transform.Find("splinter-stick").GetComponent<PickableObject>().SetPickable(true), go =>
            {
                go.GetComponent<StatusManager>().toolNeeded = "hand";
                GameObject end = Obj("slide-end", 0.6f, 0f, go), stick = Obj("splinter-stick", 0f, 0f, go);
                end.tag = "slideTrigger";
                Collider2D endCollider = Circle<Collider2D>(end, 0.1f);
                stick.AddComponent<Rigidbody2D>().isKinematic = true;
                Circle<Collider2D>(stick, 0.1f);
                Add<PickableObject>(stick, p => { p.hyperlink = stick.AddComponent<Hyperlink>(); p.unparentWhenPicked = p.isAttachable = false; });
                Add<PlayMakerFSM>(stick, f => f.FsmName = "object-manager").AddState("stuck").AddState("picked")
                    .AddState("out", f => { f.GetComponent<PickableObject>().SetUnpickable(); f.transform.parent.GetComponent<PlayMakerFSM>().SendEvent("pulled"); })
                    .AddTransition("*", "picked", "picked").AddTransition("picked", "dropped", "stuck").AddTransition("picked", "triggered", "out");
                Add<SplinterTriggerCollision>(stick, s => s.trigger = endCollider);
            });

            // scratching: a crust of two pieces (each scratched off when the scratcher enters it, as a trigger event filtered by tag would)
            // with a nugget under each, and a thorn beside it
            Symptom("crust", "scratched", f => f.GetComponent<ScratchableObject>().EnableScratchable(), go =>
            {
                go.GetComponent<StatusManager>().toolNeeded = "hand";
                go.GetComponent<StatusManager>().allowSpawnOnClothes = true;
                Spine.Unity.SkeletonDataAsset data = Skel(go).skeletonDataAsset;
                go.AddComponent<SpineSlotFader>();
                var crust = go.AddComponent<ScratchableObject>();
                for (int i = 1; i <= 2; i++)
                {
                    GameObject piece = Obj("scratchable-" + i, -0.45f + 0.3f * i, 0f, go, typeof(SpriteRenderer)), nugget = Obj("nugget-" + i, -0.45f + 0.3f * i, -0.3f, go);
                    Circle<Collider2D>(piece, 0.12f);
                    go.GetComponent<RenderedParts>().gameObjects.Add(piece);
                    crust.scratchables.Add(Add<PlayMakerFSM>(piece, f => f.FsmName = "scratchable").AddState("off").AddState("ready").AddState("scratch", f =>
                    {
                        bool byScratcher = Vector2.Distance(WunderTool.instance.wundertool.transform.Find("scratcher").position, f.transform.position) <= 0.27f;
                        if (!byScratcher || !ScratcherManager.instance.isScratching) { f.SendEvent("missed"); return; }
                        f.transform.parent.GetComponent<ScratchableObject>().ScratchableScratched(f);
                        Object.Destroy(f.gameObject);
                    }).AddTransition("*", "init", "ready").AddTransition("ready", "TRIGGER ENTER 2D", "scratch").AddTransition("scratch", "missed", "ready"));
                    data.AddSlot(nugget.name + "-1", "nugget");
                    var shape = Add<PolygonCollider2D>(nugget, c => { c.isTrigger = true; c.points = new[] { new Vector2(-0.1f, -0.1f), new Vector2(0.1f, -0.1f), new Vector2(0f, 0.1f) }; });
                    crust.nuggets.Add(Add<NuggetScript>(nugget, n => { n.nuggetRB = Add<Rigidbody2D>(nugget, r => r.isKinematic = true); n.nuggetColl = shape; n.bone = nugget.AddComponent<Spine.Unity.SkeletonUtilityBone>(); }));
                }
                crust.obstaclePlaceholders.Add(Thorn(go, thorn, 0.55f, 0.2f));
            });

            // slap: an eye that a charged hand slaps; slapped, it turns the obstacles to stone
            Symptom("stone-eye", "slapped", f => f.GetComponent<SlapSymptom>().isActive = true, go =>
            {
                go.GetComponent<StatusManager>().toolNeeded = "hand";
                Circle<Collider2D>(go, 0.25f);
                Add<SlapSymptom>(go, s => { s.objectManager = go.GetComponent<PlayMakerFSM>(); s.skelAnim = Skel(go); s.isActive = false; s.onSlapperChargedAnimation = "charged"; s.onSlapperChargedIdleAnimation = "charged-idle"; });
                go.GetComponent<PlayMakerFSM>().states.Find(s => s.name == "cured").actions.Insert(0, f => PlayMakerFSM.BroadcastEvent("petrify"));
            });
            Engine.BuildingAssets = false;
        }

        // A thing the hand picks once unlocked: WunderTool's "picked" and "dropped" move its object-manager.
        static PlayMakerFSM Item(GameObject go, float radius, Action<PickableObject> set)
        {
            StatusManager status = go.GetComponent<StatusManager>();
            status.toolNeeded = "hand";
            status.allowSpawnOnClothes = true;
            go.AddComponent<Rigidbody2D>().isKinematic = true;
            Circle<Collider2D>(go, radius);
            Add<PickableObject>(go, p => { p.hyperlink = go.AddComponent<Hyperlink>(); set(p); });
            return go.GetComponent<PlayMakerFSM>().AddState("picked").AddTransition("*", "picked", "picked").AddTransition("picked", "dropped", "unlocked");
        }

        // A placeholder on the symptom that spawns the thorn there, as one of its rendered parts.
        static PrefabPlaceholder Thorn(GameObject go, GameObject thorn, float x, float y)
        {
            GameObject spot = Obj("thorn-placeholder", x, y, go);
            go.GetComponent<RenderedParts>().gameObjects.Add(spot);
            return Add<PrefabPlaceholder>(spot, p => { p.prefab = thorn; p.renderedParts = go.GetComponent<RenderedParts>(); p.parentSymptom = go; });
        }
    }
}
