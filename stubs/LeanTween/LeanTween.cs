// Stand-in for LeanTween: move tweens advanced each frame by Time.deltaTime on a runner object ("~LeanTween")
// that is made in the scene on first use, calling onComplete at the end.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only linear and easeInOutQuad exist here, and Step treats anything but easeInOutQuad as linear;
/// LeanTween's own LeanTweenType offers many more easing curves.
/// </summary>
public enum LeanTweenType { linear, easeInOutQuad }

public class LTDescr
{
    internal GameObject go;
    internal float time, passed;
    internal Action<float> apply;
    internal LeanTweenType ease;
    internal bool orient;
    internal Action onComplete;

    public LTDescr setEase(LeanTweenType type) { ease = type; return this; }
    public LTDescr setOnComplete(Action action) { onComplete = action; return this; }
    public LTDescr setOrientToPath2d(bool doesOrient) { orient = doesOrient; return this; }

    // Moves one frame on; true when done.
    internal bool Step(float dt)
    {
        if (go == null) return true;
        passed += dt;
        float r = time > 0f ? Mathf.Clamp01(passed / time) : 1f;
        if (ease == LeanTweenType.easeInOutQuad) r = r < 0.5f ? 2f * r * r : 1f - 2f * (1f - r) * (1f - r);
        Vector3 before = go.transform.position;
        apply(r);
        Vector3 d = go.transform.position - before;
        if (orient && d.magnitude > 0f) go.transform.eulerAngles = new Vector3(0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
        if (passed < time) return false;
        onComplete?.Invoke();
        return true;
    }
}

// Cubic bezier segments of four points each: start, first control, second control, end.
public class LTBezierPath
{
    readonly Vector3[] pts;
    public LTBezierPath(Vector3[] pts) { this.pts = pts; }

    internal Vector3 Point(float t)
    {
        int segments = pts.Length / 4;
        float f = t * segments;
        int i = Math.Min((int)f, segments - 1);
        float u = f - i, v = 1f - u;
        Vector3 a = pts[i * 4], b = pts[i * 4 + 1], c = pts[i * 4 + 2], d = pts[i * 4 + 3];
        return a * (v * v * v) + b * (3f * v * v * u) + c * (3f * v * u * u) + d * (u * u * u);
    }
}

public class LeanTween : MonoBehaviour
{
    static LeanTween runner;
    readonly List<LTDescr> tweens = new List<LTDescr>();

    static LTDescr Add(GameObject go, float time, string what, Action<float> apply)
    {
        Engine.Trace("[tween] " + go.name + " " + what + " in " + time + "s");
        if (runner == null) runner = new GameObject("~LeanTween").AddComponent<LeanTween>();
        var d = new LTDescr { go = go, time = time, apply = apply };
        runner.tweens.Add(d);
        return d;
    }

    void Update()
    {
        foreach (LTDescr d in tweens.ToArray()) if (d.Step(Time.deltaTime)) tweens.Remove(d);
    }

    public static LTDescr move(GameObject go, Vector3 to, float time)
    {
        Vector3 from = go.transform.position;
        return Add(go, time, "move to " + to, r => go.transform.position = Vector3.Lerp(from, to, r));
    }

    public static LTDescr move(GameObject go, Transform to, float time)
    {
        Vector3 from = go.transform.position;
        return Add(go, time, "move to " + to.name, r => go.transform.position = Vector3.Lerp(from, to.position, r));
    }

    public static LTDescr move(GameObject go, LTBezierPath path, float time) { return Add(go, time, "move along path", r => go.transform.position = path.Point(r)); }

    public static LTDescr moveLocalY(GameObject go, float to, float time)
    {
        float from = go.transform.localPosition.y;
        return Add(go, time, "moveLocalY to " + to, r => { Vector3 p = go.transform.localPosition; p.y = Mathf.Lerp(from, to, r); go.transform.localPosition = p; });
    }
}
