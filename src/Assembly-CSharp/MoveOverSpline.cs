/*
 * Moves this object to the spline point at progression, in edit mode too, recomputing only when
 * progression changes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MoveOverSpline : MonoBehaviour {

    public PlaygroundSplines.PlaygroundSpline spline;
    [Range(0f, 1f)]
    public float progression = 0f;
    public bool loop = false;

    /// <summary>
    /// Starts at -1, outside the 0..1 range, so the first Update places the object.
    /// </summary>
    private float _previousProgression = -1f;

    void Update () {
        if(!Mathf.Approximately(progression, _previousProgression)) {
            transform.position = spline.GetPoint(loop ? progression : Mathf.Min(progression, 0.999f)); // in loop mode, 1 = 0;
            _previousProgression = progression;
        }
    }
}
