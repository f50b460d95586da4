// Stand-in for Vectrosity's VectorLine: a line through screen points on its own GameObject; nothing is drawn, but with
// `collider` set, Draw gives the object a PolygonCollider2D in world space around each segment (a trigger when `trigger`).
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous }
    public enum Joins { Weld }

    public class VectorLine
    {
        public List<Vector2> points2;
        public RectTransform rectTransform;
        public Color color = Color.white;
        public bool collider, trigger;
        readonly GameObject go;
        readonly float width;

        public VectorLine(string name, List<Vector2> points, float width, LineType lineType, Joins joins) : this(name, points, null, width, lineType, joins) { }
        /// <summary>
        /// Texture, line type and joins are ignored here, while Vectrosity uses them when it draws
        /// the line.
        /// </summary>
        public VectorLine(string name, List<Vector2> points, Texture texture, float width, LineType lineType, Joins joins)
        {
            go = new GameObject(name);
            rectTransform = go.AddComponent<RectTransform>();
            points2 = points;
            this.width = width;
        }

        public void SetColor(Color c) { color = c; }
        /// <summary>
        /// The index is ignored and the one line-wide color is returned, unlike Vectrosity, where
        /// each segment can have its own color.
        /// </summary>
        public Color GetColor(int index) { return color; }
        public void SetCanvas(Canvas canvas) { go.transform.SetParent(canvas.transform, false); }

        public void Draw()
        {
            if (!collider) return;
            Camera cam = Camera.main;
            PolygonCollider2D[] colliders = go.GetComponents<PolygonCollider2D>();
            for (int i = 0; i + 1 < points2.Count; i++)
            {
                PolygonCollider2D c = i < colliders.Length ? colliders[i] : go.AddComponent<PolygonCollider2D>();
                Vector2 a = points2[i], b = points2[i + 1], n = (b - a).normalized * (width / 2f);
                n = new Vector2(-n.y, n.x);
                var corners = new[] { a + n, b + n, b - n, a - n };
                for (int k = 0; k < 4; k++) corners[k] = go.transform.InverseTransformPoint(cam.ScreenToWorldPoint(corners[k]));
                c.points = corners;
                c.isTrigger = trigger;
            }
        }

        public static void Destroy(ref VectorLine line)
        {
            if (line == null) return;
            Object.Destroy(line.go);
            line = null;
        }
    }
}
