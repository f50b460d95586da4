// Stand-in for Unity's serialization as Instantiate uses it, and for the inspector attributes.
// A clone gets the serialized fields (public or [SerializeField], not [NonSerialized] or readonly) of each component:
// values copied, lists, arrays and [Serializable] classes copied deeply, references to objects inside the original
// pointed at their clones; anything Unity doesn't serialize (dictionaries, delegates, private fields) keeps its initial value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

    static class Cloner
    {
        const int MaxDepth = 10;

        /// <summary>
        /// A shallow copy: list, array and class fields stay shared with the original, and private
        /// fields are copied too, whereas Unity's Instantiate deeply copies only the serialized
        /// data.
        /// </summary>
        internal static Object CloneAsset(Object original) { return (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null); }

        internal static GameObject Clone(GameObject source, Transform parent, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            bool wasBuilding = Engine.BuildingAssets;
            Engine.BuildingAssets = false;
            GameObject clone = CopyHierarchy(source, map);
            Engine.BuildingAssets = wasBuilding;
            clone.transform.SetParent(parent, false);
            foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, from.GetType(), map, 0);
            return clone;
        }

        static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            go.isAsset = false;
            if (!source.activeSelf) go.SetActive(false);
            map[source] = go; map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform)
                CopyHierarchy(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            Type t = f.FieldType;
            return !typeof(Delegate).IsAssignableFrom(t) && (t.IsValueType || t == typeof(string) || t.IsArray || typeof(Object).IsAssignableFrom(t) || IsList(t) || IsSerializableClass(t));
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }
        static bool IsSerializableClass(Type t)
        {
            return t.IsClass && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(t);
        }

        static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f)) f.SetValue(to, Copy(f.GetValue(from), f.FieldType, map, depth));
        }

        internal static void Deserialize(object obj, Type type, int depth)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(f) || f.FieldType.IsValueType || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                    object v = f.GetValue(obj);
                    if (v == null)
                    {
                        if (f.FieldType == typeof(string)) v = string.Empty;
                        else if (f.FieldType.IsArray) v = Array.CreateInstance(f.FieldType.GetElementType(), 0);
                        else if (depth < MaxDepth && !f.FieldType.IsAbstract) v = Activator.CreateInstance(f.FieldType, true);
                        f.SetValue(obj, v);
                    }
                    if (v != null && depth < MaxDepth && IsSerializableClass(f.FieldType)) Deserialize(v, v.GetType(), depth + 1);
                    else if (v is IList list && depth < MaxDepth)
                        foreach (object item in list) if (item != null && IsSerializableClass(item.GetType())) Deserialize(item, item.GetType(), depth + 1);
                }
        }

        static object Copy(object value, Type type, Dictionary<Object, Object> map, int depth)
        {
            // A null string, array, list or [Serializable] class field stays null in the clone,
            // whereas Unity's serialization gives an empty string, array or list, or a new
            // instance.
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (type.IsValueType || value is string) return value;
            if (depth >= MaxDepth) return null;
            if (value is Array array)
            {
                Type element = type.GetElementType();
                Array copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), element, map, depth + 1), i);
                return copy;
            }
            if (IsList(type))
            {
                Type element = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) copy.Add(Copy(item, element, map, depth + 1));
                return copy;
            }
            if (IsSerializableClass(value.GetType()))
            {
                object copy = Activator.CreateInstance(value.GetType(), true);
                CopyFields(value, copy, value.GetType(), map, depth + 1);
                return copy;
            }
            return value;
        }
    }
}
