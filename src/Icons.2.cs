using UnityEngine;

namespace CrewAwards
{
    /// <summary>
    /// Symbol sprites, rasterised once from distance functions: white shape on
    /// transparency, so a <c>color</c> can tint them.
    /// </summary>
    internal static class Icons
    {
        const int Size = 160;
        static readonly System.Collections.Generic.Dictionary<string, Texture2D> Cache = new();

        abstract class Shape { internal abstract float Dist(Vector2 p); }

        sealed class Seg : Shape
        {
            readonly Vector2 _a, _b;
            internal Seg(float ax, float ay, float bx, float by) { _a = new Vector2(ax, ay); _b = new Vector2(bx, by); }
            internal override float Dist(Vector2 p)
            {
                var d = _b - _a;
                float t = d.sqrMagnitude < 1e-8f ? 0f : Mathf.Clamp01(Vector2.Dot(p - _a, d) / d.sqrMagnitude);
                return (p - (_a + d * t)).magnitude;
            }
        }

        sealed class Arc : Shape
        {
            readonly Vector2 _c;
            readonly float _r, _a0, _a1;
            readonly bool _fill;
            internal Arc(float cx, float cy, float r, float a0 = 0f, float a1 = 360f, bool fill = false)
            { _c = new Vector2(cx, cy); _r = r; _a0 = a0; _a1 = a1; _fill = fill; }
            internal override float Dist(Vector2 p)
            {
                var d = p - _c;
                float r = d.magnitude;
                if (_fill) return Mathf.Max(0f, r - _r);
                if (_a1 - _a0 >= 359.9f) return Mathf.Abs(r - _r);
                if (Mathf.Repeat(Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg - _a0, 360f) <= _a1 - _a0)
                    return Mathf.Abs(r - _r);
                var e0 = _c + new Vector2(Mathf.Cos(_a0 * Mathf.Deg2Rad), Mathf.Sin(_a0 * Mathf.Deg2Rad)) * _r;
                var e1 = _c + new Vector2(Mathf.Cos(_a1 * Mathf.Deg2Rad), Mathf.Sin(_a1 * Mathf.Deg2Rad)) * _r;
                return Mathf.Min((p - e0).magnitude, (p - e1).magnitude);
            }
        }

        /// <param name="closed">Last point joins back to the first.</param>
        static System.Collections.Generic.IEnumerable<Shape> Poly(bool closed, params float[] xy)
        {
            int n = xy.Length / 2;
            for (int i = 0; i < n - 1; i++) yield return new Seg(xy[2 * i], xy[2 * i + 1], xy[2 * i + 2], xy[2 * i + 3]);
            if (closed && n > 2) yield return new Seg(xy[2 * n - 2], xy[2 * n - 1], xy[0], xy[1]);
        }

        static System.Collections.Generic.List<Shape> Shapes(string name)
        {
            var l = new System.Collections.Generic.List<Shape>();
            switch (name)
            {
                case "star":
                    // A five-point star: ten polygon points 36° apart from 90°,
                    // alternating outer/inner radius.
                    var xs = new float[20];
                    for (int i = 0; i < 10; i++)
                    {
                        float a = (90f + i * 36f) * Mathf.Deg2Rad;
                        float r = (i % 2 == 0) ? 0.9f : 0.38f;
                        xs[2 * i] = Mathf.Cos(a) * r;
                        xs[2 * i + 1] = Mathf.Sin(a) * r - 0.05f;
                    }
                    l.AddRange(Poly(true, xs));
                    break;

                case "helmet":
                    l.Add(new Arc(0f, -0.15f, 0.7f, 0f, 180f));
                    l.Add(new Seg(-0.9f, -0.15f, 0.9f, -0.15f));
                    l.Add(new Seg(0f, 0.55f, 0f, 0.15f));
                    break;
                case "crosshair":
                    l.Add(new Arc(0f, 0f, 0.62f));
                    l.Add(new Arc(0f, 0f, 0.1f, fill: true));
                    l.Add(new Seg(0f, 0.9f, 0f, 0.35f));
                    l.Add(new Seg(0f, -0.9f, 0f, -0.35f));
                    l.Add(new Seg(0.9f, 0f, 0.35f, 0f));
                    l.Add(new Seg(-0.9f, 0f, -0.35f, 0f));
                    break;
                case "cross": // ✚ grave
                    l.AddRange(Poly(true, -0.25f, 0.85f, 0.25f, 0.85f, 0.25f, 0.35f, 0.75f, 0.35f,
                        0.75f, -0.15f, 0.25f, -0.15f, 0.25f, -0.65f, -0.25f, -0.65f, -0.25f, -0.15f,
                        -0.75f, -0.15f, -0.75f, 0.35f, -0.25f, 0.35f));
                    l.Add(new Seg(-0.9f, -0.85f, 0.9f, -0.85f));
                    break;
                case "door":
                    l.AddRange(Poly(false, -0.55f, -0.9f, -0.55f, 0.85f, 0.55f, 0.85f, 0.55f, -0.9f));
                    l.Add(new Seg(-0.85f, -0.9f, 0.85f, -0.9f));
                    // the knob
                    l.Add(new Arc(0.3f, -0.05f, 0.07f, fill: true));
                    break;
                case "heart":
                    l.AddRange(Poly(false, -0.95f, -0.05f, -0.45f, -0.05f, -0.3f, 0.35f,
                        -0.1f, -0.7f, 0.12f, 0.75f, 0.3f, -0.05f, 0.95f, -0.05f));
                    break;
                case "boot":
                    l.AddRange(Poly(true, -0.35f, 0.9f, 0.1f, 0.9f, 0.1f, 0.05f,
                        0.85f, -0.3f, 0.85f, -0.8f, -0.55f, -0.8f, -0.55f, 0.9f));
                    break;
                case "coin":
                    l.Add(new Arc(0f, 0f, 0.82f));
                    l.Add(new Arc(0.02f, 0.2f, 0.22f, 20f, 270f));      // S,
                    l.Add(new Arc(-0.02f, -0.24f, 0.22f, 200f, 450f));  //   C
                    l.Add(new Seg(0f, 0.6f, 0f, -0.62f));               // the slip's stroke
                    break;
                case "eye":
                    l.Add(new Arc(0f, -0.62f, 1.05f, 38f, 142f));
                    l.Add(new Arc(0f, 0.62f, 1.05f, 218f, 322f));
                    l.Add(new Arc(0f, 0f, 0.22f, fill: true));
                    break;
                case "bulb":
                    l.Add(new Arc(0f, 0.2f, 0.5f, -50f, 230f));
                    l.Add(new Seg(-0.32f, -0.18f, -0.25f, -0.5f));
                    l.Add(new Seg(0.32f, -0.18f, 0.25f, -0.5f));
                    l.Add(new Seg(-0.25f, -0.62f, 0.25f, -0.62f));
                    l.Add(new Seg(-0.18f, -0.8f, 0.18f, -0.8f));
                    l.Add(new Seg(-0.85f, 0.85f, 0.85f, -0.85f)); // the lit bulb's light lines
                    break;
                case "cat":
                    l.AddRange(Poly(false, -0.6f, 0.05f, -0.62f, 0.85f, -0.22f, 0.45f,
                        0.22f, 0.45f, 0.62f, 0.85f, 0.6f, 0.05f));   // ears + chin
                    l.Add(new Arc(0f, 0.05f, 0.6f, 180f, 360f));     // head
                    l.Add(new Arc(-0.25f, 0.08f, 0.08f, fill: true));
                    l.Add(new Arc(0.25f, 0.08f, 0.08f, fill: true));
                    l.Add(new Seg(-0.95f, -0.12f, -0.45f, -0.18f));  // whiskers
                    l.Add(new Seg(0.95f, -0.12f, 0.45f, -0.18f));
                    break;
                case "skull":
                    l.Add(new Arc(0f, 0.2f, 0.68f, -40f, 220f));
                    l.AddRange(Poly(false, -0.52f, -0.24f, -0.38f, -0.24f, -0.38f, -0.75f,
                        0.38f, -0.75f, 0.38f, -0.24f, 0.52f, -0.24f)); // jaw
                    l.Add(new Arc(-0.26f, 0.12f, 0.15f, fill: true)); // sockets
                    l.Add(new Arc(0.26f, 0.12f, 0.15f, fill: true));
                    break;
                case "box":
                    l.AddRange(Poly(true, -0.7f, -0.8f, 0.7f, -0.8f, 0.7f, 0.25f, -0.7f, 0.25f));
                    l.Add(new Seg(-0.3f, 0.95f, 0.05f, 0.5f));
                    l.Add(new Seg(0.35f, 0.95f, 0.1f, 0.55f));
                    break;
                case "camera":
                    l.AddRange(Poly(true, -0.85f, -0.6f, 0.85f, -0.6f, 0.85f, 0.4f,
                        0.35f, 0.4f, 0.22f, 0.65f, -0.22f, 0.65f, -0.35f, 0.4f, -0.85f, 0.4f)); // viewfinder hump
                    l.Add(new Arc(0f, -0.1f, 0.32f));
                    break;
                default: // a ring for unknown names
                    l.Add(new Arc(0f, 0f, 0.7f));
                    break;
            }
            return l;
        }

        /// <summary>White glyph on transparency. Cached per name.</summary>
        internal static Texture2D Get(string name)
        {
            if (Cache.TryGetValue(name ?? "", out var t) && t != null) return t;
            var shapes = Shapes(name);

            t = new Texture2D(Size, Size, TextureFormat.RGBA32, false) { name = "CrewAwards.Icon." + name };
            t.wrapMode = TextureWrapMode.Clamp;
            t.filterMode = FilterMode.Bilinear;

            // Glyphs span a 2-unit box; strokes are 0.15 units wide, their
            // edges antialiased over one texel.
            var px = new Color32[Size * Size];
            float texel = 2f / Size;
            for (int y = 0; y < Size; y++)
                for (int x = 0; x < Size; x++)
                {
                    var c = new Vector2((x + 0.5f) * texel - 1f, (y + 0.5f) * texel - 1f);
                    float d = float.MaxValue;
                    foreach (var s in shapes) d = System.Math.Min(d, s.Dist(c));
                    float cov = Mathf.Clamp01((0.075f - d) / texel + 0.5f);
                    px[y * Size + x] = new Color32(255, 255, 255, (byte)(cov * 255f));
                }

            t.SetPixels32(px);
            t.Apply(false, true);
            Cache[name ?? ""] = t;
            return t;
        }
    }
}
