// The prefabs that the game loads from Resources, in their plainest form: the components the scripts find on them,
// the inspector values their paths read, and the "object-manager" FSM graph that the prefab's PlayMaker would hold.
using System;
using UnityEngine;

namespace Wunderdoktor.Host
{
    public static partial class Scene
    {
        static void Prefabs()
        {
            // Every Register call in this method runs while this flag is true.
            Engine.BuildingAssets = true;
            Resources.Register("particles/cured-particles", Particles("cured-particles"));

            // the patient's entry and exit: unlocked, they start the patient's walk and are cured when it is done
            Symptom("special/patient-entry-symptom", "p-entered", f => PatientManager.instance.PatientEntry());
            Symptom("special/patient-exit-symptom", "p-exited", f => PatientManager.instance.PatientExit());
            Symptom("special/dialogue-symptom", "cured", build: go => go.AddComponent<DialogueSymptom>());
            // the pause block's symptom: unlocked, it waits its pauseTime and is cured
            Symptom("special/pause-symptom", "FINISHED", f => f.states.Find(s => s.name == "unlocked").finishAfter = f.FsmVariables.GetFsmFloat("pauseTime").Value);

            // a wound to suture with the needle: its points in a row, stitched in order
            Symptom("wound", "sutured", f => f.GetComponent<NeedlePointManager>().UnlockSymptom(), go => Stitches(go));
            Engine.BuildingAssets = false;
        }

        // The needle's part of a wound: three points in a row, stitched in order.
        static NeedlePointManager Stitches(GameObject go)
        {
            // Relies on Symptom having added StatusManager before it calls build.
            go.GetComponent<StatusManager>().toolNeeded = "needle";
            var manager = go.AddComponent<NeedlePointManager>();
            for (int i = 1; i <= 3; i++)
            {
                // For i = 1..3 the points sit at x = -0.3, 0 and 0.3.
                GameObject point = Obj("suture-point-" + i, -0.6f + 0.3f * i, 0f, go);
                point.tag = "needlePoint";
                // The colliders start disabled.
                Circle<Collider2D>(point, 0.12f).enabled = false;
                point.AddComponent<NeedlePointCollision>();
                Skel(point).skeletonDataAsset.AddSlot("point", "point");
                point.AddComponent<SpineSlotFader>();
                manager.needlePoints.Add(new NeedlePointManager.NeedlePoint { pointGO = point, stitchID = i });
                // Stitch ids 1, 2, 3 are listed in the same order as the points.
                manager.stitchOrder.Add(i);
            }
            return manager;
        }

        static GameObject Particles(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<ParticlePlayground.PlaygroundParticlesC>();
            return go;
        }

        // A symptom prefab: StatusManager, RenderedParts over one sprite, and an object-manager FSM that is locked until
        // "unlock" (running onUnlock), is cured by the cure event and despawns on "despawn".
        public static GameObject Symptom(string path, string cureEvent, Action<PlayMakerFSM> onUnlock = null, Action<GameObject> build = null)
        {
            // The object is named after the last path segment, e.g. "special/pause-symptom" gives
            // "pause-symptom". A path with no '/' is used whole.
            var go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
            var art = new GameObject("art", typeof(SpriteRenderer));
            art.transform.SetParent(go.transform, false);
            go.AddComponent<RenderedParts>().gameObjects.Add(art);
            go.AddComponent<StatusManager>().curedEffect = CuredEffect.SimplyDestroy;
            var fsm = go.AddComponent<PlayMakerFSM>();
            fsm.FsmName = "object-manager";
            // "*" transitions apply from any state. The cure event is handled only in "unlocked",
            // so a locked symptom ignores it.
            fsm.AddState("locked").AddState("unlocked", onUnlock).AddState("cured", f => f.GetComponent<StatusManager>().SymptomCured())
                .AddState("despawned", f => UnityEngine.Object.Destroy(f.gameObject))
                .AddTransition("*", "unlock", "unlocked").AddTransition("*", "lock", "locked").AddTransition("*", "despawn", "despawned")
                .AddTransition("unlocked", cureEvent, "cured");
            // build runs after the components and FSM exist, so it can use them.
            build?.Invoke(go);
            // Registered under "symptoms/", the prefix SpawnSymptom loads from.
            Resources.Register("symptoms/" + path, go);
            return go;
        }
    }
}
