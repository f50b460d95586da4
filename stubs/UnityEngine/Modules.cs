// Stand-in for Unity's UI (Graphic, Image, Slider, Toggle), SceneManagement (loads scenes through the host's loader),
// EventSystems (the selected object) and Analytics (records each custom event in the log).
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour { public Color color = Color.white; }
    public class Image : Graphic { public Sprite sprite; }
    /// <summary>
    /// A plain field here: Unity's Slider clamps value to minValue..maxValue (0..1 by default) and
    /// raises onValueChanged.
    /// </summary>
    public class Slider : Behaviour { public float value; }
    /// <summary>
    /// Setting isOn raises no onValueChanged here, as it does in Unity.
    /// </summary>
    public class Toggle : Behaviour { public bool isOn; }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name; }

    public static class SceneManager
    {
        internal static Scene activeScene = new Scene { name = "main" };
        // The host's scene builder: called with the scene's name when a scene loads.
        public static Action<string> loader;
        public static Scene GetActiveScene() { return activeScene; }
        public static void LoadScene(string name) { Engine.Trace("[scene] load " + name); Engine.RequestScene(name); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        public static EventSystem current { get { var all = Engine.FindAll<EventSystem>(false); return all.Count > 0 ? all[0] : null; } }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled }

    public static class Analytics
    {
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> events = new List<KeyValuePair<string, IDictionary<string, object>>>();
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            events.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData));
            var parts = new List<string>();
            if (eventData != null) foreach (var kv in eventData) parts.Add(kv.Key + "=" + kv.Value);
            Engine.Trace("[analytics] " + customEventName + " " + string.Join(", ", parts));
            return AnalyticsResult.Ok;
        }
    }
}
