// Stand-in for Unity's renderers, materials, camera, canvas and particle system: they hold their values; nothing is drawn.
// The camera is orthographic and maps linearly between the screen (through its viewport rect) and its view.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, the camera ignores its own rotation and has no perspective mode. Values set on
    /// renderers, materials and particle systems change nothing else.
    /// </summary>
    public class Texture : Object { }
    public class Sprite : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string property, float value) { floats[property] = value; }
        public float GetFloat(string property) { return floats.TryGetValue(property, out float v) ? v : 0f; }
    }

    public class MaterialPropertyBlock
    {
        readonly Dictionary<string, Vector4> values = new Dictionary<string, Vector4>();
        public void SetFloat(string name, float value) { values[name] = new Vector4(value, 0f, 0f, 0f); }
        public void SetColor(string name, Color value) { values[name] = value; }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public float GetFloat(string name) { return values.TryGetValue(name, out Vector4 v) ? v.x : 0f; }
        public Vector4 GetVector(string name) { return values.TryGetValue(name, out Vector4 v) ? v : new Vector4(0f, 0f, 0f, 0f); }
        internal void CopyTo(MaterialPropertyBlock other) { other.values.Clear(); foreach (var kv in values) other.values[kv.Key] = kv.Value; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
        public void SetPropertyBlock(MaterialPropertyBlock properties) { properties.CopyTo(block); }
        public void GetPropertyBlock(MaterialPropertyBlock properties) { block.CopyTo(properties); }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
    }

    public class MeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { public float time = 5f; }
    public class ParticleSystemRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        public bool isPlaying;
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public static Camera main { get { foreach (Camera c in Engine.FindAll<Camera>(false)) if (c.tag == "MainCamera" && c.enabled) return c; return null; } }

        float Aspect { get { return Screen.width * rect.width / (Screen.height * rect.height); } }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float u = (p.x - rect.x * Screen.width) / (rect.width * Screen.width) - 0.5f;
            float v = (p.y - rect.y * Screen.height) / (rect.height * Screen.height) - 0.5f;
            Vector3 c = transform.position;
            return new Vector3(c.x + u * 2f * orthographicSize * Aspect, c.y + v * 2f * orthographicSize, c.z + p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 c = transform.position;
            float u = (w.x - c.x) / (2f * orthographicSize * Aspect) + 0.5f;
            float v = (w.y - c.y) / (2f * orthographicSize) + 0.5f;
            return new Vector3(rect.x * Screen.width + u * rect.width * Screen.width, rect.y * Screen.height + v * rect.height * Screen.height, w.z - c.z);
        }
    }

    public class Canvas : Behaviour
    {
        public bool overrideSorting;
        public int sortingOrder;
        public string sortingLayerName = "Default";
    }

    public class CanvasRenderer : Component
    {
        public float alpha = 1f;
        public void SetAlpha(float value) { alpha = value; }
        /// <summary>
        /// Unity's Clear removes the cached geometry and leaves alpha as it is, but this stub sets
        /// alpha to 0 instead.
        /// </summary>
        public void Clear() { alpha = 0f; }
    }
}
