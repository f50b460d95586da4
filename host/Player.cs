// Plays Unity's part for the player: starts the scene and turns input lines into frames, pointer, button and key input.
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace Wunderdoktor.Host
{
    /// <summary>
    /// Program calls Start once and then passes each input line to Execute; apart from the culture
    /// below, the class holds no state of its own.
    /// </summary>
    public static class Player
    {
        /// <summary>
        /// All number parsing goes through this culture, so "0.5" reads as one half on every
        /// machine.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // A fresh engine with the main scene loaded and its first frame run.
        public static void Start()
        {
            // Set before the engine is reset, so game code that parses or formats numbers without
            // naming a culture also uses the invariant one from the first frame.
            CultureInfo.CurrentCulture = Inv;
            Engine.Reset();
            // The loader must be in place before LoadNow, so that loading "main" builds the
            // objects through Scene.Build.
            UnityEngine.SceneManagement.SceneManager.loader = Scene.Build;
            Engine.LoadNow("main");
            Engine.Frame();
        }

        /// <summary>
        /// Returns false only for an unknown command or a name that matches no object; Program then
        /// stops with exit code 1. Blank lines and lines starting with "#" are skipped.
        /// </summary>
        public static bool Execute(string line)
        {
            // At most four parts, with empty entries dropped, so the last part keeps its inner
            // spaces: "call patient SetText hello world" gives "call", "patient", "SetText",
            // "hello world".
            string[] p = line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0 || p[0].StartsWith("#")) return true;
            switch (p[0])
            {
                case "wait": Engine.Run(float.Parse(p[1], Inv)); break;
                // The pointer gets z 0, and one frame then runs so that scripts see the new
                // position.
                case "mouse": Input.SetMouseWorld(new Vector3(float.Parse(p[1], Inv), float.Parse(p[2], Inv), 0f)); Engine.Frame(); break;
                case "down": Input.SetButton(0, true); Engine.Frame(); break;
                case "up": Input.SetButton(0, false); Engine.Frame(); break;
                case "key": Input.PressKey(p[1]); Engine.Frame(); break;
                // The click takes three frames: the pointer moves onto the object, then the button
                // goes down, then up. Scripts that check hover, press and release each get their
                // own frame.
                case "click":
                    GameObject target = Find(p[1]);
                    if (target == null) return Fail("no object " + p[1]);
                    Input.SetMouseWorld(target.transform.position);
                    Engine.Frame();
                    Input.SetButton(0, true); Engine.Frame();
                    Input.SetButton(0, false); Engine.Frame();
                    break;
                case "call":
                    GameObject receiver = Find(p[1]);
                    if (receiver == null) return Fail("no object " + p[1]);
                    // The optional fourth part is sent as the message's string argument, or null
                    // when it is absent.
                    receiver.SendMessage(p[2], p.Length > 3 ? p[3] : null);
                    Engine.Frame();
                    break;
                case "show":
                    GameObject shown = Find(p[1]);
                    if (shown == null) return Fail("no object " + p[1]);
                    Show(shown);
                    break;
                default: return Fail("unknown command: " + line);
            }
            return true;
        }

        /// <summary>
        /// Logs with the "[host]" prefix and returns false, so a case can return its result
        /// directly.
        /// </summary>
        static bool Fail(string message) { Engine.Trace("[host] " + message); return false; }

        // An active object by name, else an inactive one.
        public static GameObject Find(string name) { return GameObject.Find(name) ?? Engine.FindInactive(name); }

        /// <summary>
        /// Logs the name, an "(inactive)" mark when the object is not active in the hierarchy, and
        /// the position. Each component's public state is then listed level by level up its type
        /// chain.
        /// </summary>
        static void Show(GameObject go)
        {
            Engine.Trace("[show] " + go.name + (go.activeInHierarchy ? "" : " (inactive)") + " at " + go.transform.position);
            // The walk stops at the first type in UnityEngine's own assembly and namespace. A
            // script derived from MonoBehaviour lists its own levels and stops at MonoBehaviour; a
            // built-in component such as Transform lists nothing.
            foreach (Component c in go.GetComponents<Component>())
                for (Type t = c.GetType(); t.Assembly != typeof(GameObject).Assembly || t.Namespace != "UnityEngine"; t = t.BaseType)
                {
                    // DeclaredOnly lists each member once, at the level that declares it.
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                        Engine.Trace("[show]   " + c.GetType().Name + "." + f.Name + " = " + Describe(f.GetValue(c)));
                    // Indexers are skipped because GetValue without index arguments cannot read
                    // them. Write-only properties are skipped too.
                    foreach (PropertyInfo p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                        if (p.GetIndexParameters().Length == 0 && p.CanRead) Engine.Trace("[show]   " + c.GetType().Name + "." + p.Name + " = " + Describe(p.GetValue(c)));
                }
        }

        /// <summary>
        /// Collections show only their count, so a list of three entries prints "[3 items]"; null
        /// prints "null", and anything else uses ToString.
        /// </summary>
        static string Describe(object v)
        {
            if (v is System.Collections.ICollection list && !(v is string)) return "[" + list.Count + " items]";
            return v == null ? "null" : v.ToString();
        }
    }
}
