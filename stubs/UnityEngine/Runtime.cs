// Stand-in for Unity's coroutine types, Time, Input, Debug, Application, Screen, SystemInfo, Cursor, TextEditor (the clipboard)
// and Resources (text assets from the copied Resources folder, prefabs registered by the host, blank placeholders for art).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Time advances only by the step the host passes in, so realtimeSinceStartup follows that step
    /// rather than the wall clock. Application, Screen and SystemInfo give fixed or host-set values
    /// and don't query the machine's display or graphics device.
    /// </summary>
    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<System.Collections.IEnumerator> stack = new Stack<System.Collections.IEnumerator>();
        internal System.Collections.IEnumerator Root;
        internal string MethodName;
        internal bool done, endOfFrame;
        internal float resumeTime;
        internal int resumeFrame;
        internal Coroutine wait;
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeScale = 1f;
        static float levelLoadTime;
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        internal static void Advance(float step)
        {
            realtimeSinceStartup += step;
            deltaTime = step * timeScale; time += deltaTime;
        }
        internal static void LevelLoaded() { levelLoadTime = time; }
        internal static void Reset() { time = deltaTime = realtimeSinceStartup = levelLoadTime = 0f; timeScale = 1f; }
    }

    // Input is set by the host (or a test) before a frame; the Down and Up calls are true on the frame of the change only.
    public static class Input
    {
        static Vector3 screenPosition;
        static readonly bool[] held = new bool[3], wasHeld = new bool[3], down = new bool[3], up = new bool[3];
        static readonly HashSet<string> keysQueued = new HashSet<string>(), keysDown = new HashSet<string>();
        static GameObject hovered, pressed;

        public static Vector3 mousePosition { get { return screenPosition; } }
        public static bool GetMouseButton(int button) { return held[button]; }
        public static bool GetMouseButtonDown(int button) { return down[button]; }
        public static bool GetMouseButtonUp(int button) { return up[button]; }
        /// <summary>
        /// Any name is accepted and lower-cased, whereas Unity throws an ArgumentException for a
        /// key name it does not know.
        /// </summary>
        public static bool GetKeyDown(string name) { return keysDown.Contains(name.ToLowerInvariant()); }

        public static void SetMouseWorld(Vector3 world) { screenPosition = Camera.main != null ? Camera.main.WorldToScreenPoint(world) : world; }
        public static void SetButton(int button, bool isHeld) { held[button] = isHeld; }
        public static void PressKey(string name) { keysQueued.Add(name.ToLowerInvariant()); }

        internal static void NextFrame()
        {
            for (int i = 0; i < 3; i++) { down[i] = held[i] && !wasHeld[i]; up[i] = !held[i] && wasHeld[i]; wasHeld[i] = held[i]; }
            keysDown.Clear(); keysDown.UnionWith(keysQueued); keysQueued.Clear();
        }

        // Unity's OnMouseEnter/Over/Exit/Down/Drag/Up/UpAsButton, sent to the topmost collider under the pointer.
        internal static void SendMouseEvents()
        {
            Camera cam = Camera.main;
            if (cam == null) return;
            Collider2D top = Physics2D.TopmostAt(cam.ScreenToWorldPoint(screenPosition));
            GameObject now = top == null ? null : top.gameObject;
            if (now != hovered) { Engine.SendToObject(hovered, "OnMouseExit"); hovered = now; Engine.SendToObject(now, "OnMouseEnter"); }
            else Engine.SendToObject(now, "OnMouseOver");
            if (down[0] && now != null) { pressed = now; Engine.SendToObject(now, "OnMouseDown"); }
            else if (held[0] && pressed != null) Engine.SendToObject(pressed, "OnMouseDrag");
            if (up[0] && pressed != null)
            {
                GameObject p = pressed; pressed = null;
                Engine.SendToObject(p, "OnMouseUp");
                if (p == now) Engine.SendToObject(p, "OnMouseUpAsButton");
            }
        }

        internal static void Clear()
        {
            for (int i = 0; i < 3; i++) held[i] = wasHeld[i] = down[i] = up[i] = false;
            keysQueued.Clear(); keysDown.Clear(); hovered = pressed = null;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Engine.Trace(Convert.ToString(message)); }
        public static void LogWarning(object message) { Engine.Trace("Warning: " + message); }
        public static void LogError(object message) { Engine.Trace("Error: " + message); }
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }

    // persistentDataPath and dataPath are the folder named by WUNDERDOKTOR_DATA (default: Wunderdoktor in the user's local data folder).
    public static class Application
    {
        public static string persistentDataPath { get { return DataFolder(); } }
        /// <summary>
        /// Unity's dataPath is the game's own data folder, not the persistent folder returned here.
        /// </summary>
        public static string dataPath { get { return DataFolder(); } }
        public static string version = "1.0";
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static readonly List<string> openedURLs = new List<string>();
        /// <summary>
        /// Nothing is opened, and Quit does not end the program; both only write a trace line.
        /// </summary>
        public static void OpenURL(string url) { openedURLs.Add(url); Engine.Trace("[url] " + url); }
        public static void Quit() { Engine.Trace("[quit]"); }
        static string DataFolder()
        {
            string dir = Environment.GetEnvironmentVariable("WUNDERDOKTOR_DATA");
            if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Wunderdoktor");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    [Serializable]
    public struct Resolution
    {
        public int width, height;
        public override string ToString() { return width + " x " + height; }
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
        public static bool fullScreen = true;
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
        public static Resolution[] resolutions =
        {
            new Resolution { width = 1280, height = 720 }, new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 }, new Resolution { width = 2560, height = 1440 },
        };
        public static void SetResolution(int w, int h, bool full)
        {
            width = w; height = h; fullScreen = full;
            Engine.Trace("[screen] " + w + " x " + h + (full ? " fullscreen" : " windowed"));
        }
    }

    public static class SystemInfo
    {
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.Null; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
        public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture + " x" + Environment.ProcessorCount; } }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor { public static CursorLockMode lockState; }

    // The system clipboard: Copy puts the text into TextEditor.clipboard.
    public class TextEditor
    {
        public static string clipboard = string.Empty;
        public string text = string.Empty;
        public void SelectAll() { }
        /// <summary>
        /// Copies the whole text whatever is selected, since SelectAll does nothing, and never
        /// reaches the operating system's clipboard as Unity's Copy does.
        /// </summary>
        public void Copy() { clipboard = text; Engine.Trace("[clipboard] " + text); }
    }

    public class TextAsset : Object
    {
        public string text;
        public byte[] bytes;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

        // The host registers the prefabs (asset GameObjects) that the game loads by path.
        public static void Register(string path, Object asset) { registered[path] = asset; }
        internal static void Clear() { registered.Clear(); placeholders.Clear(); }

        public static Object Load(string path, Type type)
        {
            if (registered.TryGetValue(path, out Object obj) && type.IsInstanceOfType(obj)) return obj;
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                string baseName = Path.Combine(AppContext.BaseDirectory, "Resources", path);
                foreach (string ext in new[] { "", ".json", ".txt", ".bytes" })
                    if (File.Exists(baseName + ext))
                        return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(baseName + ext), bytes = File.ReadAllBytes(baseName + ext) };
                if (type == typeof(TextAsset)) return null;
            }
            // Unity returns null for a path it cannot load. Here any non-text type gets a blank
            // placeholder, made once per type and path and returned again on later calls.
            string key = type.FullName + ":" + path;
            if (!placeholders.TryGetValue(key, out obj))
            {
                bool was = Engine.BuildingAssets;
                Engine.BuildingAssets = true;
                obj = type == typeof(GameObject) || type == typeof(Object) ? new GameObject(Path.GetFileName(path)) : (Object)Activator.CreateInstance(type);
                Engine.BuildingAssets = was;
                obj.name = Path.GetFileName(path);
                placeholders[key] = obj;
            }
            return obj;
        }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Engine.FindAll<T>(true).ToArray(); }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4, OpenGLCore = 17, Vulkan = 21 }
}
