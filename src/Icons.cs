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
			Vector2 vector = _b - _a;
			float num = ((vector.sqrMagnitude < 1E-08f) ? 0f : Mathf.Clamp01(Vector2.Dot(p - _a, vector) / vector.sqrMagnitude));
			return (p - (_a + vector * num)).magnitude;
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
			Vector2 vector = p - _c;
			float magnitude = vector.magnitude;
			if (_fill)
			{
				return Mathf.Max(0f, magnitude - _r);
			}
			if (_a1 - _a0 >= 359.9f)
			{
				return Mathf.Abs(magnitude - _r);
			}
			// Angle of p measured from _a0 and wrapped into [0,360), so spans that cross 0° or
			// 360° work. For the coin's 200°..450° arc, a point at 0° gives -200 → 160, which is
			// inside the 250° span, while a point at 100° gives 260, which is outside.
			float num = Mathf.Repeat(Mathf.Atan2(vector.y, vector.x) * 57.29578f - _a0, 360f);
			if (num <= _a1 - _a0)
			{
				return Mathf.Abs(magnitude - _r);
			}
			// Outside the span, the nearest part of the arc is one of its two end points.
			Vector2 vector2 = _c + new Vector2(Mathf.Cos(_a0 * ((float)Math.PI / 180f)), Mathf.Sin(_a0 * ((float)Math.PI / 180f))) * _r;
			Vector2 vector3 = _c + new Vector2(Mathf.Cos(_a1 * ((float)Math.PI / 180f)), Mathf.Sin(_a1 * ((float)Math.PI / 180f))) * _r;
			return Mathf.Min((p - vector2).magnitude, (p - vector3).magnitude);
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
		List<Shape> list = new List<Shape>();
		switch (name)
		{
		case "star":
		{
			float[] array = new float[20];
			// Ten points spaced 36° apart, starting at the top, alternating between outer radius
			// 0.9 (even j) and inner radius 0.38, then shifted down 0.05.
			for (int j = 0; j < 10; j++)
			{
				float num3 = (90f + (float)j * 36f) * ((float)Math.PI / 180f);
				float num4 = ((j % 2 != 0) ? 0.38f : 0.9f);
				array[2 * j] = Mathf.Cos(num3) * num4;
				array[2 * j + 1] = Mathf.Sin(num3) * num4 - 0.05f;
			}
			list.AddRange(Poly(closed: true, array));
			break;
		}
		case "helmet":
			list.Add(new Arc(0f, -0.15f, 0.7f, 0f, 180f));
			list.Add(new Seg(-0.9f, -0.15f, 0.9f, -0.15f));
			list.Add(new Seg(0f, 0.55f, 0f, 0.15f));
			break;
		case "crosshair":
			list.Add(new Arc(0f, 0f, 0.62f, 0f, 360f));
			list.Add(new Arc(0f, 0f, 0.1f, 0f, 360f, fill: true));
			list.Add(new Seg(0f, 0.9f, 0f, 0.35f));
			list.Add(new Seg(0f, -0.9f, 0f, -0.35f));
			list.Add(new Seg(0.9f, 0f, 0.35f, 0f));
			list.Add(new Seg(-0.9f, 0f, -0.35f, 0f));
			break;
		case "cross":
			list.AddRange(Poly(closed: true, -0.25f, 0.85f, 0.25f, 0.85f, 0.25f, 0.35f, 0.75f, 0.35f, 0.75f, -0.15f, 0.25f, -0.15f, 0.25f, -0.65f, -0.25f, -0.65f, -0.25f, -0.15f, -0.75f, -0.15f, -0.75f, 0.35f, -0.25f, 0.35f));
			list.Add(new Seg(-0.9f, -0.85f, 0.9f, -0.85f));
			break;
		case "door":
			list.AddRange(Poly(closed: false, -0.55f, -0.9f, -0.55f, 0.85f, 0.55f, 0.85f, 0.55f, -0.9f));
			list.Add(new Seg(-0.85f, -0.9f, 0.85f, -0.9f));
			list.Add(new Arc(0.3f, -0.05f, 0.07f, 0f, 360f, fill: true));
			break;
		case "heart":
			list.AddRange(Poly(closed: false, -0.95f, -0.05f, -0.45f, -0.05f, -0.3f, 0.35f, -0.1f, -0.7f, 0.12f, 0.75f, 0.3f, -0.05f, 0.95f, -0.05f));
			break;
		case "boot":
			list.AddRange(Poly(closed: true, -0.35f, 0.9f, 0.1f, 0.9f, 0.1f, 0.05f, 0.85f, -0.3f, 0.85f, -0.8f, -0.55f, -0.8f, -0.55f, 0.9f));
			break;
		case "coin":
			list.Add(new Arc(0f, 0f, 0.82f, 0f, 360f));
			list.Add(new Arc(0.02f, 0.2f, 0.22f, 20f, 270f));
			list.Add(new Arc(-0.02f, -0.24f, 0.22f, 200f, 450f));
			list.Add(new Seg(0f, 0.6f, 0f, -0.62f));
			break;
		case "eye":
			list.Add(new Arc(0f, -0.62f, 1.05f, 38f, 142f));
			list.Add(new Arc(0f, 0.62f, 1.05f, 218f, 322f));
			list.Add(new Arc(0f, 0f, 0.22f, 0f, 360f, fill: true));
			break;
		case "bulb":
			list.Add(new Arc(0f, 0.2f, 0.5f, -50f, 230f));
			list.Add(new Seg(-0.32f, -0.18f, -0.25f, -0.5f));
			list.Add(new Seg(0.32f, -0.18f, 0.25f, -0.5f));
			list.Add(new Seg(-0.25f, -0.62f, 0.25f, -0.62f));
			list.Add(new Seg(-0.18f, -0.8f, 0.18f, -0.8f));
			list.Add(new Seg(-0.85f, 0.85f, 0.85f, -0.85f));
			break;
		case "cat":
			list.AddRange(Poly(closed: false, -0.6f, 0.05f, -0.62f, 0.85f, -0.22f, 0.45f, 0.22f, 0.45f, 0.62f, 0.85f, 0.6f, 0.05f));
			list.Add(new Arc(0f, 0.05f, 0.6f, 180f, 360f));
			list.Add(new Arc(-0.25f, 0.08f, 0.08f, 0f, 360f, fill: true));
			list.Add(new Arc(0.25f, 0.08f, 0.08f, 0f, 360f, fill: true));
			list.Add(new Seg(-0.95f, -0.12f, -0.45f, -0.18f));
			list.Add(new Seg(0.95f, -0.12f, 0.45f, -0.18f));
			break;
		case "skull":
			list.Add(new Arc(0f, 0.2f, 0.68f, -40f, 220f));
			list.AddRange(Poly(closed: false, -0.52f, -0.24f, -0.38f, -0.24f, -0.38f, -0.75f, 0.38f, -0.75f, 0.38f, -0.24f, 0.52f, -0.24f));
			list.Add(new Arc(-0.26f, 0.12f, 0.15f, 0f, 360f, fill: true));
			list.Add(new Arc(0.26f, 0.12f, 0.15f, 0f, 360f, fill: true));
			break;
		case "box":
			list.AddRange(Poly(closed: true, -0.7f, -0.8f, 0.7f, -0.8f, 0.7f, 0.25f, -0.7f, 0.25f));
			list.Add(new Seg(-0.3f, 0.95f, 0.05f, 0.5f));
			list.Add(new Seg(0.35f, 0.95f, 0.1f, 0.55f));
			break;
		case "camera":
			list.AddRange(Poly(closed: true, -0.85f, -0.6f, 0.85f, -0.6f, 0.85f, 0.4f, 0.35f, 0.4f, 0.22f, 0.65f, -0.22f, 0.65f, -0.35f, 0.4f, -0.85f, 0.4f));
			list.Add(new Arc(0f, -0.1f, 0.32f, 0f, 360f));
			break;
		// Any name not listed, including null, gets a plain ring.
		default:
			list.Add(new Arc(0f, 0f, 0.7f, 0f, 360f));
			break;
		}
		return list;
	}

	internal static Texture2D Get(string name)
	{
		// The Unity null comparison also rejects a cached texture that has since been destroyed,
		// so that texture is rebuilt. Null names share the "" key.
		if (Cache.TryGetValue(name ?? "", out var value) && (UnityEngine.Object)value != (UnityEngine.Object)null)
		{
			return value;
		}
		List<Shape> list = Shapes(name);
		value = new Texture2D(160, 160, TextureFormat.RGBA32, false)
		{
			name = "CrewAwards.Icon." + name
		};
		value.wrapMode = TextureWrapMode.Clamp;
		value.filterMode = FilterMode.Bilinear;
		Color32[] array = new Color32[Size * Size];
		// Pixel pitch in shape space: 2/160. Pixel centres run from -0.99375 to 0.99375, and row i
		// maps to y.
		float num = 0.0125f;
		for (int i = 0; i < 160; i++)
		{
			for (int j = 0; j < 160; j++)
			{
				Vector2 p = new Vector2(((float)j + 0.5f) * num - 1f, ((float)i + 0.5f) * num - 1f);
				float num2 = float.MaxValue;
				foreach (Shape item in list)
				{
					num2 = Math.Min(num2, item.Dist(p));
				}
				// Gives strokes a half-width of 0.075 (six pixels) with a one-pixel soft edge. A
				// distance of 0.075 gives alpha 0.5 (127), 0.0625 or less gives 255, and 0.0875 or
				// more gives 0. Filled discs return 0 inside, so they are fully opaque.
				float num3 = Mathf.Clamp01((0.075f - num2) / num + 0.5f);
				array[i * 160 + j] = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, (byte)(num3 * 255f));
			}
		}
		value.SetPixels32(array);
		// No mipmaps, and the pixel data is released from CPU memory after upload, so the texture
		// cannot be read back.
		value.Apply(updateMipmaps: false, makeNoLongerReadable: true);
		Cache[name ?? ""] = value;
		return value;
	}
}
