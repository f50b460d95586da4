// Stand-in for Particle Playground: PlaygroundParticlesC holds its emission values (Emit logs), the example scripts'
// SystemSequence starts a system's emission after its delay, and PlaygroundSpline gives points along its path.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ParticlePlayground
{
    public class PlaygroundParticlesC : MonoBehaviour
    {
        public bool emit = true, loop = true;
        public float emissionRate = 1f;
        public ParticleSystemRenderer particleSystemRenderer;

        void Awake()
        {
            if (particleSystemRenderer == null) particleSystemRenderer = GetComponent<ParticleSystemRenderer>() ?? gameObject.AddComponent<ParticleSystemRenderer>();
        }

        public void Emit(bool setEmission) { emit = setEmission; Engine.Trace("[particles] " + name + " emit " + setEmission); }
    }

    [Serializable]
    public class SystemSequence
    {
        public PlaygroundParticlesC particles;
        public float delay;

        public IEnumerator StartDelayedEmission()
        {
            yield return new WaitForSeconds(delay);
            particles.Emit(true);
        }
    }
}

namespace PlaygroundSplines
{
    // A path through its points (local to its transform), straight between them.
    public class PlaygroundSpline : MonoBehaviour
    {
        public List<Vector3> points = new List<Vector3>();

        public Vector3 GetPoint(float t)
        {
            float f = Mathf.Clamp01(t) * (points.Count - 1);
            int i = Math.Min((int)f, points.Count - 2);
            return transform.TransformPoint(Vector3.Lerp(points[i], points[i + 1], f - i));
        }
    }
}
