// Stand-in for Destructible2D: the components hold their values; the quad fracturer splits its object into FractureCount
// pieces (the object and its clones) and sends OnEndSplit with their destructibles to the object;
// the destroyer removes its object when its life runs out, fading the destructible's colour over the last FadeDuration.
using System.Collections.Generic;
using UnityEngine;

namespace Destructible2D
{
    public class D2dDestructible : MonoBehaviour { public Color Color = Color.white; }
    public class D2dPolygonCollider : MonoBehaviour { }
    public class D2dSorter : MonoBehaviour { public int SortingOrder; }

    public class D2dQuadFracturer : MonoBehaviour
    {
        public int FractureCount = 5;
        public bool Fracture()
        {
            Engine.Trace("[d2d] fracture " + name + " into " + FractureCount);
            var pieces = new List<D2dDestructible> { GetComponent<D2dDestructible>() };
            for (int i = 1; i < FractureCount; i++) pieces.Add(Instantiate(gameObject, transform.position, transform.rotation).GetComponent<D2dDestructible>());
            SendMessage("OnEndSplit", pieces);
            return true;
        }
    }

    public class D2dDestroyer : MonoBehaviour
    {
        public float Life = 1f, FadeDuration = 1f;
        public bool Fade;

        void Update()
        {
            Life -= Time.deltaTime;
            D2dDestructible d = GetComponent<D2dDestructible>();
            if (Fade && d != null && Life < FadeDuration) d.Color.a = Mathf.Clamp01(Life / FadeDuration);
            if (Life <= 0f) { Engine.Trace("[d2d] destroy " + name); Destroy(gameObject); enabled = false; }
        }
    }
}
