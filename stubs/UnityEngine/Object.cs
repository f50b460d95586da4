// Stand-in for Unity's UnityEngine.Object, GameObject, Component, Behaviour and MonoBehaviour:
// objects with names, tags, layers, active flags and components, their lifecycle messages,
// Instantiate (a clone with its children, field values copied, inner references pointed at the clone) and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName = string.Empty;
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float delay) { if (!IsNull(obj)) Engine.QueueDestroy(obj, delay); }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null, false, Vector3.zero, Quaternion.identity); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false, Vector3.zero, Quaternion.identity); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return Instantiate(original, null, true, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return Instantiate(original, parent, true, position, rotation); }

        static T Instantiate<T>(T original, Transform parent, bool place, Vector3 position, Quaternion rotation) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            // The copy keeps the original's name here, whereas Unity's Instantiate adds (Clone) to
            // it.
            if (source == null) return (T)Cloner.CloneAsset(original);
            GameObject clone = Cloner.Clone(source, parent, out Dictionary<Object, Object> map);
            clone.name = source.name + "(Clone)";
            if (place) { clone.transform.position = position; clone.transform.rotation = rotation; }
            Engine.Wake(clone);
            return (T)map[original];
        }

        public static T[] FindObjectsOfType<T>() where T : Object { return Engine.FindAll<T>(false).ToArray(); }
        public static T FindObjectOfType<T>() where T : Object { var all = Engine.FindAll<T>(false); return all.Count > 0 ? all[0] : null; }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Plain construction: no Awake or OnEnable message is sent, unlike Unity's CreateInstance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public override string name { get { return go.name; } set { go.name = value; } }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public void SendMessage(string method, object value = null) { go.SendMessage(method, value); }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (go != null && go.activeInHierarchy && !Engine.IsPending(go)) { if (value) Engine.Enable(this); else Engine.Disable(this); }
            }
        }
        public bool isActiveAndEnabled { get { return isEnabled && go != null && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, enabledState, started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Engine.FindMethod(GetType(), methodName);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return Engine.StartCoroutine(this, routine, methodName);
        }
        public void StopCoroutine(Coroutine routine) { Engine.StopCoroutines(this, c => c == routine); }
        public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, c => c.Root == routine); }
        public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, c => c.MethodName == methodName); }
        public void StopAllCoroutines() { Engine.StopCoroutines(this, c => true); }

        public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.Invoke(this, methodName, time, repeatRate); }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool isAsset;
        bool active = true;
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] componentTypes)
        {
            this.name = name;
            isAsset = Engine.BuildingAssets;
            transform = new Transform();
            Attach(transform);
            Engine.Register(this);
            foreach (Type t in componentTypes) AddComponent(t);
        }

        internal void Attach(Component c) { c.go = this; components.Add(c); }

        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            if (!value && was) Engine.Deactivating(this);
            active = value;
            if (value && activeInHierarchy) Engine.Wake(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            Cloner.Deserialize(c, type, 0);
            Attach(c);
            if (activeInHierarchy) Engine.Wake(this);
            return c;
        }

        public T GetComponent<T>() { foreach (Component c in components) if (c is T t && !c.destroyed) return t; return default(T); }
        public Component GetComponent(Type type) { foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c; return null; }
        public T[] GetComponents<T>() { var list = new List<T>(); foreach (Component c in components) if (c is T t && !c.destroyed) list.Add(t); return list.ToArray(); }
        /// <summary>
        /// Searches inactive children, and this object whatever its state, whereas Unity's
        /// GetComponentInChildren without includeInactive skips inactive GameObjects.
        /// </summary>
        public T GetComponentInChildren<T>() { T t = GetComponent<T>(); if (t != null) return t; foreach (Transform child in transform) { t = child.gameObject.GetComponentInChildren<T>(); if (t != null) return t; } return default(T); }

        public static GameObject Find(string name) { return Engine.Find(name); }

        // Calls the method on every MonoBehaviour of this object, as Unity's SendMessage does.
        public void SendMessage(string methodName, object value = null)
        {
            bool found = false;
            foreach (Component c in components.ToArray())
            {
                MethodInfo m = c is MonoBehaviour ? Engine.FindMethod(c.GetType(), methodName) : null;
                if (m == null) continue;
                found = true;
                ParameterInfo[] ps = m.GetParameters();
                // A string value is converted here to the type of a single non-string parameter in
                // the invariant culture, so "2.5" reaches a float parameter as 2.5; Unity's
                // SendMessage does no such conversion.
                object arg = ps.Length == 1 && value is string s && ps[0].ParameterType != typeof(string) ? Convert.ChangeType(s, ps[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) : value;
                Engine.Call(c, m, ps.Length == 0 ? null : new[] { arg });
            }
            if (!found) Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
        }
    }
}
