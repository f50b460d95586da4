// The main scene as Unity would load it, in its plainest form: the objects that the scripts find by name or are wired to,
// the managers on them and the inspector values that the started paths read. Prefabs are in Prefabs.cs.
using System;
using System.Collections.Generic;
using System.Reflection;
using Spine.Unity;
using TMPro;
using UnityEngine;

namespace Wunderdoktor.Host
{
    public static partial class Scene
    {
        static readonly Vector3 Away = new Vector3(50f, 50f, 0f);

        static GameObject system;

        public static void Build(string sceneName)
        {
            Prefabs();
            Room();
            Tools();
            Creatures();
            Challenges();
            Story();
            Oven();
            Services();
            Debugging();
            WireAll();
        }

        static T Manager<T>() where T : Component { return system.GetComponent<T>(); }

        // ---------- helpers ----------
        public static GameObject Obj(string name, float x = 0f, float y = 0f, GameObject parent = null, params Type[] components)
        {
            var go = new GameObject(name, components);
            if (parent != null) go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = new Vector3(x, y, 0f);
            return go;
        }

        static T Add<T>(GameObject go, Action<T> set = null) where T : Component
        {
            T c = go.AddComponent<T>();
            set?.Invoke(c);
            return c;
        }

        // A skeleton with the animations the path waits for: each (name, duration, events as "time:name").
        public static SkeletonAnimation Skel(GameObject go, params (string name, float duration, string[] events)[] animations)
        {
            var data = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            foreach (var a in animations)
            {
                var events = new List<(float, string)>();
                foreach (string e in a.events) events.Add((float.Parse(e.Split(':')[0], System.Globalization.CultureInfo.InvariantCulture), e.Substring(e.IndexOf(':') + 1)));
                data.AddAnimation(a.name, a.duration, events.ToArray());
            }
            if (go.GetComponent<Renderer>() == null) go.AddComponent<MeshRenderer>();
            var skel = go.GetComponent<SkeletonAnimation>() ?? go.AddComponent<SkeletonAnimation>();
            skel.skeletonDataAsset = data;
            return skel;
        }
        public static (string, float, string[]) Anim(string name, float duration, params string[] events) { return (name, duration, events); }

        public static T Circle<T>(GameObject go, float radius, bool trigger = true) where T : Collider2D
        {
            var c = go.AddComponent<CircleCollider2D>();
            c.radius = radius; c.isTrigger = trigger;
            return c as T;
        }

        // A collider whose "button" FSM runs the action at each click on it.
        static Collider2D Button(GameObject go, float radius, Action<PlayMakerFSM> pressed)
        {
            Add<PlayMakerFSM>(go, f => f.FsmName = "button").AddState("ready").AddState("pressed", pressed).AddTransition("*", "MOUSE DOWN", "pressed");
            return Circle<Collider2D>(go, radius);
        }

        // Unity's scene file wires every reference of a manager; here the ones that no path needs in a particular form
        // get a blank object of their type, out of the camera's view (a game script's on an inactive object).
        static void Wire(Component component, params string[] leaveEmpty) { Wire(component, component.GetType(), component.name + ".", leaveEmpty, 0); }

        static void Wire(object target, Type type, string prefix, string[] leaveEmpty, int depth)
        {
            for (Type t = type; t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (Array.IndexOf(leaveEmpty, f.Name) >= 0 || f.IsInitOnly) continue;
                    Type ft = f.FieldType;
                    object value = f.GetValue(target);
                    if (typeof(UnityEngine.Object).IsAssignableFrom(ft))
                    {
                        if (value as UnityEngine.Object != null) continue;
                        f.SetValue(target, Blank(ft, prefix + f.Name));
                    }
                    else if (ft.IsClass && ft.IsSerializable && ft.Assembly == typeof(PatientManager).Assembly && value != null && depth < 3)
                        Wire(value, ft, prefix, leaveEmpty, depth + 1);
                }
        }

        static UnityEngine.Object Blank(Type type, string name)
        {
            if (type == typeof(GameObject)) return Obj(name, Away.x, Away.y);
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = Obj(name, Away.x, Away.y);
                if (type.Assembly == typeof(PatientManager).Assembly) go.SetActive(false);
                if (type == typeof(Transform)) return go.transform;
                Component c = go.AddComponent(type == typeof(Collider2D) ? typeof(CircleCollider2D) : type == typeof(Renderer) ? typeof(MeshRenderer) : type);
                if (c is SkeletonAnimation) go.AddComponent<MeshRenderer>();
                return c;
            }
            var asset = (UnityEngine.Object)Activator.CreateInstance(type);
            asset.name = name;
            return asset;
        }
    }
}
