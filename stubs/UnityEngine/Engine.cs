// Stand-in for Unity's player loop. Not part of Unity's API: this is the engine side that the host and the tests drive.
// It keeps the scene's objects, runs their messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy),
// coroutines and Invokes, advances time in fixed steps, sends the 2D trigger and mouse messages and loads scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public static float FixedStep = 1f / 60f;
        public static int frameCount;
        // While set, new GameObjects are assets (prefabs) outside the scene, and get no messages.
        public static bool BuildingAssets;
        // While set (the scene is being built), Awake and OnEnable wait for EndLoad, as in Unity.
        public static bool Loading;
        // Every line that the game and the stand-ins log; printed too while Echo is set.
        public static readonly List<string> Lines = new List<string>();
        public static bool Echo = true;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> assets = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invocations = new List<Invocation>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static bool inEndOfFrame;
        static string sceneToLoad;

        class Invocation { public MonoBehaviour owner; public string method; public float time, repeat; }

        public static void Trace(string line)
        {
            lock (Lines) Lines.Add(line);
            if (Echo) Console.WriteLine(line);
        }

        // ---------- objects ----------
        internal static void Register(GameObject go) { (go.isAsset ? assets : objects).Add(go); }
        internal static bool IsPending(GameObject go) { return Loading || go.isAsset; }

        internal static GameObject Find(string name)
        {
            foreach (GameObject go in objects) if (go.name == name && !go.destroyed && go.activeInHierarchy) return go;
            return null;
        }
        public static GameObject FindInactive(string name)
        {
            foreach (GameObject go in objects) if (go.name == name && !go.destroyed) return go;
            return null;
        }
        internal static List<T> FindAll<T>(bool withInactiveAndAssets) where T : Object
        {
            var list = new List<T>();
            foreach (GameObject go in withInactiveAndAssets ? Concat(objects, assets) : objects)
            {
                if (go.destroyed || (!withInactiveAndAssets && !go.activeInHierarchy)) continue;
                if (go is T g) list.Add(g);
                foreach (Component c in go.components) if (c is T t && !c.destroyed) list.Add(t);
            }
            return list;
        }
        static List<GameObject> Concat(List<GameObject> a, List<GameObject> b) { var l = new List<GameObject>(a); l.AddRange(b); return l; }

        static IEnumerable<GameObject> Hierarchy(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform) foreach (GameObject g in Hierarchy(child.gameObject)) yield return g;
        }

        // Awake and OnEnable for the object and its children that are active, as Unity does when they first become active.
        internal static void Wake(GameObject root)
        {
            if (IsPending(root)) return;
            foreach (GameObject go in new List<GameObject>(Hierarchy(root)))
            {
                if (!go.activeInHierarchy || go.destroyed) continue;
                foreach (Component c in go.components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || c.destroyed) continue;
                    if (!mb.awoken) Awake(mb);
                    if (mb.enabled && !mb.enabledState && go.activeInHierarchy && !mb.destroyed) Enable(mb);
                }
            }
        }

        // The scene is built: its objects' and the assets' fields are deserialized, then they wake as in Unity.
        public static void EndLoad()
        {
            Loading = false;
            foreach (GameObject go in Concat(objects, assets))
                foreach (Component c in go.components) Cloner.Deserialize(c, c.GetType(), 0);
            foreach (GameObject go in objects.ToArray()) if (go.transform.parent == null) Wake(go);
        }

        internal static void Enable(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.enabledState) return;
            if (!mb.awoken) Awake(mb);
            mb.enabledState = true; Message(mb, "OnEnable");
        }
        static void Awake(MonoBehaviour mb)
        {
            mb.awoken = true;
            Message(mb, "Awake");
        }
        internal static void Disable(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.enabledState) return;
            mb.enabledState = false; Message(mb, "OnDisable");
        }

        internal static void Deactivating(GameObject root)
        {
            if (IsPending(root)) return;
            foreach (GameObject go in new List<GameObject>(Hierarchy(root)))
            {
                if (!go.activeSelf) continue;
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb) { Disable(mb); StopCoroutines(mb, co => true); }
            }
        }

        internal static void QueueDestroy(Object obj, float delay) { destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyComponent(c);
                go.destroyed = true;
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go); assets.Remove(go);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c) { DestroyComponent(c); c.gameObject.components.Remove(c); }
            else obj.destroyed = true;
        }
        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.enabledState) Disable(mb);
                if (mb.awoken) Message(mb, "OnDestroy");
                StopCoroutines(mb, co => true);
                CancelInvoke(mb, null);
            }
            c.destroyed = true;
        }

        // ---------- messages ----------
        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + "." + name;
            if (methods.TryGetValue(key, out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (candidate.Name == name && candidate.GetParameters().Length <= 1) { m = candidate; break; }
            methods[key] = m;
            return m;
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
            catch (ArgumentException e) { LogException(e); }
            return null;
        }

        public static void LogException(Exception e)
        {
            string[] frames = (e.StackTrace ?? "").Split('\n');
            // Only the exception's type, message and first two stack lines are logged, where
            // Unity's console keeps the full trace. As in Unity, the failing call is abandoned and
            // the frame goes on.
            Trace(e.GetType().Name + ": " + e.Message + "\n" + string.Join("\n", frames, 0, Math.Min(2, frames.Length)));
        }

        static void Message(MonoBehaviour mb, string name, object arg = null)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null) return;
            object result = Call(mb, m, m.GetParameters().Length == 0 ? null : new[] { arg });
            if (result is IEnumerator routine) StartCoroutine(mb, routine, name);
        }

        internal static void SendToObject(GameObject go, string name, object arg = null)
        {
            if (go == null || go.destroyed || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.enabled && !mb.destroyed) Message(mb, name, arg);
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (Component c in go.components) if (c is MonoBehaviour mb && mb.enabled) list.Add(mb);
            return list;
        }

        // ---------- coroutines and Invoke ----------
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy || owner.destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, Root = routine, MethodName = name };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { LogException(e); Finish(co); return; }
                if (co.done) return;
                if (!moved) { co.stack.Pop(); if (co.stack.Count == 0) { Finish(co); return; } continue; }
                object y = top.Current;
                co.wait = null;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) co.resumeTime = Time.time + w.seconds;
                else co.resumeTime = float.MinValue;
                co.resumeFrame = y is WaitForEndOfFrame && !inEndOfFrame ? frameCount : frameCount + 1;
                co.endOfFrame = y is WaitForEndOfFrame;
                co.wait = y as Coroutine;
                return;
            }
        }
        static void Finish(Coroutine co) { co.done = true; coroutines.Remove(co); }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine co in coroutines.ToArray()) if (co.owner == (object)owner && which(co)) Finish(co);
        }

        static void RunCoroutines(bool endOfFrame)
        {
            inEndOfFrame = endOfFrame;
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.endOfFrame != endOfFrame || co.resumeFrame > frameCount) continue;
                if (co.wait != null && !co.wait.done) continue;
                if (co.resumeTime > Time.time) continue;
                Advance(co);
            }
            inEndOfFrame = false;
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invocations.Add(new Invocation { owner = owner, method = method, time = Time.time + time, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method) { invocations.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method)); }

        static void RunInvocations()
        {
            foreach (Invocation i in invocations.ToArray())
            {
                if (i.time > Time.time || !invocations.Contains(i)) continue;
                if (i.repeat > 0f) i.time += i.repeat; else invocations.Remove(i);
                if (i.owner.destroyed) { invocations.Remove(i); continue; }
                MethodInfo m = FindMethod(i.owner.GetType(), i.method);
                if (m != null) Call(i.owner, m, null);
            }
        }

        // ---------- the frame ----------
        public static void Frame()
        {
            // Each frame advances time by exactly FixedStep, unlike Unity, where frame time varies
            // with the machine.
            Time.Advance(FixedStep);
            Input.NextFrame();
            foreach (MonoBehaviour mb in Behaviours())
                if (!mb.started && !mb.destroyed && mb.isActiveAndEnabled) { mb.started = true; Message(mb, "Start"); }
            // Physics steps once per frame here and no FixedUpdate message is ever sent. Unity
            // steps physics and calls FixedUpdate on its own fixed timestep, zero or more times
            // per frame.
            if (Time.deltaTime > 0f) Physics2D.Step();
            Input.SendMouseEvents();
            foreach (MonoBehaviour mb in Behaviours())
                if (!mb.started && !mb.destroyed && mb.isActiveAndEnabled) { mb.started = true; Message(mb, "Start"); }
            foreach (MonoBehaviour mb in Behaviours()) if (mb.started && mb.isActiveAndEnabled) Message(mb, "Update");
            RunInvocations();
            RunCoroutines(false);
            foreach (MonoBehaviour mb in Behaviours()) if (mb.started && mb.isActiveAndEnabled) Message(mb, "LateUpdate");
            foreach (var pair in destroyQueue.ToArray())
                if (pair.Value <= Time.time) { destroyQueue.Remove(pair); DestroyNow(pair.Key); }
            RunCoroutines(true);
            frameCount++;
            if (sceneToLoad != null) { string name = sceneToLoad; sceneToLoad = null; LoadNow(name); }
        }

        public static void Run(float seconds)
        {
            // Time only moves in whole FixedStep frames. At 1/60, Run(1f) gives ceil(60 - 0.0001)
            // = 60 frames; the small subtraction keeps float rounding from making it 61.
            // Run(0.02f) gives 2 frames, about 0.033 s.
            int frames = (int)Math.Ceiling(seconds / FixedStep - 1e-4);
            for (int i = 0; i < frames; i++) Frame();
        }

        // ---------- scenes ----------
        internal static void RequestScene(string name) { sceneToLoad = name; }

        // Unloads the scene and has the host's loader build the named one.
        public static void LoadNow(string name)
        {
            foreach (GameObject go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            objects.Clear(); coroutines.Clear(); invocations.Clear(); destroyQueue.Clear();
            Physics2D.Clear(); Input.Clear();
            Time.LevelLoaded();
            SceneManager.activeScene = new Scene { name = name };
            Loading = true;
            try { SceneManager.loader?.Invoke(name); }
            finally { EndLoad(); }
        }

        // Back to a bare engine: no scene, no assets, no log, time at zero.
        public static void Reset()
        {
            Loading = false; BuildingAssets = false;
            foreach (GameObject go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            objects.Clear(); assets.Clear(); coroutines.Clear(); invocations.Clear(); destroyQueue.Clear();
            Physics2D.Clear(); Input.Clear(); Resources.Clear(); Time.Reset();
            sceneToLoad = null; frameCount = 0;
            lock (Lines) Lines.Clear();
        }
    }
}
