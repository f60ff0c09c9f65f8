/*
 * Draws white line-art icons into 160×160 RGBA textures from simple vector shapes. Shapes turns an
 * icon name into line segments and circular arcs laid out in a square running from -1 to 1, and
 * Poly joins coordinate pairs into chained segments. Get measures, for every pixel, the distance
 * to the nearest shape and turns that distance into an anti-aliased alpha value. Finished textures
 * are cached by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CrewAwards;

internal static class Icons
{
	/// <summary>
	/// A stroke primitive: Dist returns the distance from a point to the stroke's centre line, or 0
	/// inside a filled shape.
	/// </summary>
	private abstract class Shape
	{
		internal abstract float Dist(Vector2 p);
	}

	private sealed class Seg : Shape
	{
		private readonly Vector2 _a;
		private readonly Vector2 _b;

		internal Seg(float ax, float ay, float bx, float by)
		{
			_a = new Vector2(ax, ay);
			_b = new Vector2(bx, by);
		}

		/// <summary>
		/// Projects p onto the segment and clamps the projection to the ends. For a=(0,0), b=(2,0)
		/// and p=(3,1), the projection is 6/4=1.5, clamped to 1, so the closest point is (2,0) and
		/// the distance is 1. When both ends are the same point, t is 0 and the result is the
		/// distance to that point.
		/// </summary>
		internal override float Dist(Vector2 p)
		{
			Vector2 d = _b - _a;
			float t = ((d.sqrMagnitude < 1E-08f) ? 0f : Mathf.Clamp01(Vector2.Dot(p - _a, d) / d.sqrMagnitude));
			return (p - (_a + d * t)).magnitude;
		}
	}

	private sealed class Arc : Shape
	{
		private readonly Vector2 _c;

		private readonly float _r;

		private readonly float _a0;

		private readonly float _a1;

		/// <summary>
		/// When true, the arc is a solid disc and the angle range is ignored.
		/// </summary>
		private readonly bool _fill;

		internal Arc(float cx, float cy, float r, float a0 = 0f, float a1 = 360f, bool fill = false)
		{
			_c = new Vector2(cx, cy);
			_r = r;
			_a0 = a0;
			_a1 = a1;
			_fill = fill;
		}

		internal override float Dist(Vector2 p)
		{
			Vector2 d = p - _c;
			float r = d.magnitude;
			if (_fill)
			{
				return Mathf.Max(0f, r - _r);
			}
			if (_a1 - _a0 >= 359.9f)
			{
				return Mathf.Abs(r - _r);
			}
			// Angle of p measured from _a0 and wrapped into [0,360), so spans that cross 0° or
			// 360° work. For the coin's 200°..450° arc, a point at 0° gives -200 → 160, which is
			// inside the 250° span, while a point at 100° gives 260, which is outside.
			float angle = Mathf.Repeat(Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg - _a0, 360f);
			if (angle <= _a1 - _a0)
			{
				return Mathf.Abs(r - _r);
			}
			// Outside the span, the nearest part of the arc is one of its two end points.
			Vector2 e0 = _c + new Vector2(Mathf.Cos(_a0 * Mathf.Deg2Rad), Mathf.Sin(_a0 * Mathf.Deg2Rad)) * _r;
			Vector2 e1 = _c + new Vector2(Mathf.Cos(_a1 * Mathf.Deg2Rad), Mathf.Sin(_a1 * Mathf.Deg2Rad)) * _r;
			return Mathf.Min((p - e0).magnitude, (p - e1).magnitude);
		}
	}

	private const int Size = 160;

	private static readonly Dictionary<string, Texture2D> Cache = new Dictionary<string, Texture2D>();

	/// <summary>
	/// Takes x,y pairs. n pairs give n-1 segments, plus a closing segment when closed and there are
	/// at least three points. A trailing unpaired value is dropped by the integer division.
	/// </summary>
	private static IEnumerable<Shape> Poly(bool closed, params float[] xy)
	{
		int n = xy.Length / 2;
		for (int i = 0; i < n - 1; i++)
		{
			yield return new Seg(xy[2 * i], xy[2 * i + 1], xy[2 * i + 2], xy[2 * i + 3]);
		}
		if (closed && n > 2)
		{
			yield return new Seg(xy[2 * n - 2], xy[2 * n - 1], xy[0], xy[1]);
		}
	}

	private static List<Shape> Shapes(string name)
	{
		List<Shape> shapes = new List<Shape>();
		switch (name)
		{
		case "star":
		{
			float[] xs = new float[20];
			// Ten points spaced 36° apart, starting at the top, alternating between outer radius
			// 0.9 (even j) and inner radius 0.38, then shifted down 0.05.
			for (int j = 0; j < 10; j++)
			{
				float a = (90f + j * 36f) * Mathf.Deg2Rad;
				float r = ((j % 2 != 0) ? 0.38f : 0.9f);
				xs[2 * j] = Mathf.Cos(a) * r;
				xs[2 * j + 1] = Mathf.Sin(a) * r - 0.05f;
			}
			shapes.AddRange(Poly(closed: true, xs));
			break;
		}
		case "helmet":
			shapes.Add(new Arc(0f, -0.15f, 0.7f, 0f, 180f));
			shapes.Add(new Seg(-0.9f, -0.15f, 0.9f, -0.15f));
			shapes.Add(new Seg(0f, 0.55f, 0f, 0.15f));
			break;
		case "crosshair":
			shapes.Add(new Arc(0f, 0f, 0.62f, 0f, 360f));
			shapes.Add(new Arc(0f, 0f, 0.1f, 0f, 360f, fill: true));
			shapes.Add(new Seg(0f, 0.9f, 0f, 0.35f));
			shapes.Add(new Seg(0f, -0.9f, 0f, -0.35f));
			shapes.Add(new Seg(0.9f, 0f, 0.35f, 0f));
			shapes.Add(new Seg(-0.9f, 0f, -0.35f, 0f));
			break;
		case "cross":
			shapes.AddRange(Poly(closed: true, -0.25f, 0.85f, 0.25f, 0.85f, 0.25f, 0.35f, 0.75f, 0.35f, 0.75f, -0.15f, 0.25f, -0.15f, 0.25f, -0.65f, -0.25f, -0.65f, -0.25f, -0.15f, -0.75f, -0.15f, -0.75f, 0.35f, -0.25f, 0.35f));
			shapes.Add(new Seg(-0.9f, -0.85f, 0.9f, -0.85f));
			break;
		case "door":
			shapes.AddRange(Poly(closed: false, -0.55f, -0.9f, -0.55f, 0.85f, 0.55f, 0.85f, 0.55f, -0.9f));
			shapes.Add(new Seg(-0.85f, -0.9f, 0.85f, -0.9f));
			shapes.Add(new Arc(0.3f, -0.05f, 0.07f, 0f, 360f, fill: true));
			break;
		case "heart":
			shapes.AddRange(Poly(closed: false, -0.95f, -0.05f, -0.45f, -0.05f, -0.3f, 0.35f, -0.1f, -0.7f, 0.12f, 0.75f, 0.3f, -0.05f, 0.95f, -0.05f));
			break;
		case "boot":
			shapes.AddRange(Poly(closed: true, -0.35f, 0.9f, 0.1f, 0.9f, 0.1f, 0.05f, 0.85f, -0.3f, 0.85f, -0.8f, -0.55f, -0.8f, -0.55f, 0.9f));
			break;
		case "coin":
			shapes.Add(new Arc(0f, 0f, 0.82f, 0f, 360f));
			shapes.Add(new Arc(0.02f, 0.2f, 0.22f, 20f, 270f));
			shapes.Add(new Arc(-0.02f, -0.24f, 0.22f, 200f, 450f));
			shapes.Add(new Seg(0f, 0.6f, 0f, -0.62f));
			break;
		case "eye":
			shapes.Add(new Arc(0f, -0.62f, 1.05f, 38f, 142f));
			shapes.Add(new Arc(0f, 0.62f, 1.05f, 218f, 322f));
			shapes.Add(new Arc(0f, 0f, 0.22f, 0f, 360f, fill: true));
			break;
		case "bulb":
			shapes.Add(new Arc(0f, 0.2f, 0.5f, -50f, 230f));
			shapes.Add(new Seg(-0.32f, -0.18f, -0.25f, -0.5f));
			shapes.Add(new Seg(0.32f, -0.18f, 0.25f, -0.5f));
			shapes.Add(new Seg(-0.25f, -0.62f, 0.25f, -0.62f));
			shapes.Add(new Seg(-0.18f, -0.8f, 0.18f, -0.8f));
			shapes.Add(new Seg(-0.85f, 0.85f, 0.85f, -0.85f));
			break;
		case "cat":
			shapes.AddRange(Poly(closed: false, -0.6f, 0.05f, -0.62f, 0.85f, -0.22f, 0.45f, 0.22f, 0.45f, 0.62f, 0.85f, 0.6f, 0.05f));
			shapes.Add(new Arc(0f, 0.05f, 0.6f, 180f, 360f));
			shapes.Add(new Arc(-0.25f, 0.08f, 0.08f, 0f, 360f, fill: true));
			shapes.Add(new Arc(0.25f, 0.08f, 0.08f, 0f, 360f, fill: true));
			shapes.Add(new Seg(-0.95f, -0.12f, -0.45f, -0.18f));
			shapes.Add(new Seg(0.95f, -0.12f, 0.45f, -0.18f));
			break;
		case "skull":
			shapes.Add(new Arc(0f, 0.2f, 0.68f, -40f, 220f));
			shapes.AddRange(Poly(closed: false, -0.52f, -0.24f, -0.38f, -0.24f, -0.38f, -0.75f, 0.38f, -0.75f, 0.38f, -0.24f, 0.52f, -0.24f));
			shapes.Add(new Arc(-0.26f, 0.12f, 0.15f, 0f, 360f, fill: true));
			shapes.Add(new Arc(0.26f, 0.12f, 0.15f, 0f, 360f, fill: true));
			break;
		case "box":
			shapes.AddRange(Poly(closed: true, -0.7f, -0.8f, 0.7f, -0.8f, 0.7f, 0.25f, -0.7f, 0.25f));
			shapes.Add(new Seg(-0.3f, 0.95f, 0.05f, 0.5f));
			shapes.Add(new Seg(0.35f, 0.95f, 0.1f, 0.55f));
			break;
		case "camera":
			shapes.AddRange(Poly(closed: true, -0.85f, -0.6f, 0.85f, -0.6f, 0.85f, 0.4f, 0.35f, 0.4f, 0.22f, 0.65f, -0.22f, 0.65f, -0.35f, 0.4f, -0.85f, 0.4f));
			shapes.Add(new Arc(0f, -0.1f, 0.32f, 0f, 360f));
			break;
		// Any name not listed, including null, gets a plain ring.
		default:
			shapes.Add(new Arc(0f, 0f, 0.7f, 0f, 360f));
			break;
		}
		return shapes;
	}

	internal static Texture2D Get(string name)
	{
		// The Unity null comparison also rejects a cached texture that has since been destroyed,
		// so that texture is rebuilt. Null names share the "" key.
		if (Cache.TryGetValue(name ?? "", out var tex) && tex != null)
		{
			return tex;
		}
		List<Shape> shapes = Shapes(name);
		tex = new Texture2D(Size, Size, TextureFormat.RGBA32, false)
		{
			name = "CrewAwards.Icon." + name
		};
		tex.wrapMode = TextureWrapMode.Clamp;
		tex.filterMode = FilterMode.Bilinear;
		Color32[] px = new Color32[Size * Size];
		// Pixel pitch in shape space: 2/160. Pixel centres run from -0.99375 to 0.99375, and row i
		// maps to y.
		float pitch = 0.0125f;
		for (int i = 0; i < Size; i++)
		{
			for (int j = 0; j < Size; j++)
			{
				Vector2 p = new Vector2((j + 0.5f) * pitch - 1f, (i + 0.5f) * pitch - 1f);
				float dist = float.MaxValue;
				foreach (Shape shape in shapes)
				{
					dist = Math.Min(dist, shape.Dist(p));
				}
				// Gives strokes a half-width of 0.075 (six pixels) with a one-pixel soft edge. A
				// distance of 0.075 gives alpha 0.5 (127), 0.0625 or less gives 255, and 0.0875 or
				// more gives 0. Filled discs return 0 inside, so they are fully opaque.
				float alpha = Mathf.Clamp01((0.075f - dist) / pitch + 0.5f);
				px[i * Size + j] = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, (byte)(alpha * 255f));
			}
		}
		tex.SetPixels32(px);
		// No mipmaps, and the pixel data is released from CPU memory after upload, so the texture
		// cannot be read back.
		tex.Apply(updateMipmaps: false, makeNoLongerReadable: true);
		Cache[name ?? ""] = tex;
		return tex;
	}
}
