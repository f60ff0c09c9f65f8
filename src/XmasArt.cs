/*
 * Builds the holiday art and sound procedurally and returns them as raw arrays. Tinsel paints a
 * garland frame into a float RGBA buffer, using At for positions on the border, Line for strands
 * and Ball for baubles, all blended by Over, then converts it to bytes. FlakeAlpha renders four
 * flake shapes into one alpha strip. Flake works out any flake's state at a given time from Hash
 * alone, so nothing needs storing between frames. Bells synthesises the chime into a float sample
 * buffer at Rate. Both random generators use fixed seeds, so every call returns the same output.
 */
using System;
using System.Linq;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using HarmonyLib;
using ModMenu;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace CrewAwards
{
    // The holiday art and the bells, drawn in code at load rather than shipped as assets.
    internal static class XmasArt
    {
        // Flakes are drawn from four shapes, one cell each.
        internal const int FlakeCell = 64, FlakeKinds = 4;
        /// <summary>
        /// Flake indices at or above BackFlakes take the fixed branch in Flake. Rate is the sample
        /// rate in Hz that Bells uses for both timing and buffer length.
        /// </summary>
        internal const int BackFlakes = 90, FrontFlakes = 16, Rate = 44100;
        internal const float Inset = 0.93f;

        // A garland running round the border with baubles hung along it and clustered
        // in the corners, written as an RGBA buffer with its rows flipped bottom-up.
        internal static byte[] Tinsel(int w, int h)
        {
            // A fixed seed lays out the same strands and baubles on every call, so the border
            // looks identical each time it is built.
            var rnd = new System.Random(1224);
            var px = new float[w * h * 4];
            // Drawing happens in a 1280-wide design space, scaled into pixels by U, and PH is the
            // height in those units. For a 1280 by 720 target, U is 1 and PH is 720. The border
            // rectangle is then 1242 by 682, inset 19 on each side, and its perimeter P is 3848.
            float U = w / 1280f, S = 1280f, PH = h / U;
            float f = 19, fw = S - 2 * f, fh = PH - 2 * f;
            float P = 2 * (fw + fh);

            // Garland is sprayed in two layers of greens, then a sparser layer of glints.
            foreach (var L in new[] { 0, 1, 2 })
            for (float d = 0; d < P; d += (L == 2 ? 1.5f : 0.45f) * (0.5f + (float)rnd.NextDouble()))
            {
                // Steps average 0.45 units for the greens and 1.5 for glints. At a P of 3848, each
                // green layer lays about 8,500 strands and the glint layer about 2,600, all
                // radiating from the rail point at d.
                At(d, f, fw, fh, out var cx, out var cy, out var nx, out var ny);
                // Two slow sines bend the rail in and out along its normal by up to 5.2 units, and
                // sw lengthens or shortens strands by up to 32 percent, so the garland is not a
                // straight band.
                float sag = 2.6f * (float)(Math.Sin(d * 0.0231) + Math.Sin(d * 0.0577 + 1.3));
                float sw = 1 + .16f * (float)(Math.Sin(d * .0137 + 2) + Math.Sin(d * .0419));
                cx += nx * sag;
                cy += ny * sag;
                double A = rnd.NextDouble() * Math.PI * 2;
                // Strand length starts from 15, 12 or 10 by layer and is scaled by sw and a random
                // 0.45 to 1.2. O then scatters the root up to 5 units either side of the rail.
                float r = (L == 0 ? 15f : L == 1 ? 12f : 10f) * sw * (.45f + .75f * (float)rnd.NextDouble());
                float O = ((float)rnd.NextDouble() - .5f) * 10;
                cx += nx * O;
                cy += ny * O;
                float x = cx + (float)Math.Cos(A) * r, y = cy + (float)Math.Sin(A) * r;
                float[] c;
                // Glints take colour 0 40 percent of the time, colour 1 26 percent, colour 2 24
                // percent and colour 3 10 percent. The first green layer uses Greens 0 or 1 and
                // the second uses 1 or 2, so lighter green lands over darker.
                if (L == 2)
                {
                    double q = rnd.NextDouble();
                    c = Glints[q < .4 ? 0 : q < .66 ? 1 : q < .9 ? 2 : 3];
                }
                else c = Greens[L == 0 ? rnd.Next(2) : 1 + rnd.Next(2)];
                float lum = .75f + .5f * (float)rnd.NextDouble();
                // Design units become pixels only here. Glints are drawn thinner and slightly more
                // opaque than the green strands.
                Line(px, w, h, cx * U, cy * U, x * U, y * U, (L == 2 ? .75f : 1) * U, c, lum, L == 2 ? .9f : .85f);
            }

            // Baubles hung along the rails, kept clear of the corners and never the same
            // colour twice in a row.
            var cwO = new float[] { 0, fw, fw + fh, 2 * fw + fh };
            // prev holds the last bauble colour so the redraw loop below can reject a repeat; with
            // three colours that loop always ends.
            int prev = -1;
            // Baubles are spaced a random 85 to 180 units apart along the perimeter.
            for (float d = 45; d < P - 30; d += 85 + 95 * (float)rnd.NextDouble())
            {
                bool corner = false;
                // cwO holds the offsets where each side begins. A bauble within 50 units of one is
                // skipped, which leaves room for the corner clusters.
                foreach (var o in cwO) if (Math.Abs(d - o) < 50) corner = true;
                if (corner) continue;
                At(d, f, fw, fh, out var cx, out var cy, out var nx, out var ny);
                // O runs from -2.7 to 6.3 and is mostly positive, so baubles sit a little inside
                // the rail, because the normal from At points into the frame.
                float O = ((float)rnd.NextDouble() - .3f) * 9;
                int pick; do pick = rnd.Next(Balls.Length); while (pick == prev); prev = pick;
                Ball(px, w, h, (cx + nx * O) * U, (cy + ny * O) * U, (7 + 4.5f * (float)rnd.NextDouble()) * U, Balls[pick]);
            }
            for (int k = 0; k < 4; k++)
            {
                // Each corner in turn, one step in from the rail on each.
                float cx = k == 0 || k == 3 ? f + 7 : S - f - 7,
                      cy = k < 2 ? f + 7 : PH - f - 7;
                // ddx and ddy point inward from the corner, for example +1,+1 at top-left and
                // -1,-1 at bottom-right.
                float ddx = cx < S / 2 ? 1 : -1, ddy = cy < PH / 2 ? 1 : -1;
                // t rotates which colour sits in the middle, with k 0 and 3 both giving 0. Each
                // corner gets one bauble along each rail and a larger one on the corner itself.
                // That one is drawn last, so it overlaps the other two, and all three colours
                // appear.
                int t = k % 3;
                Ball(px, w, h, (cx + ddx * (15 + rnd.Next(4))) * U, (cy - ddy * rnd.Next(5)) * U, (9 + rnd.Next(3)) * U, Balls[(t + 1) % 3]);
                Ball(px, w, h, (cx - ddx * rnd.Next(5)) * U, (cy + ddy * (15 + rnd.Next(4))) * U, (8 + rnd.Next(3)) * U, Balls[(t + 2) % 3]);
                Ball(px, w, h, (cx + ddx * 2) * U, (cy + ddy * 2) * U, (11 + rnd.Next(3)) * U, Balls[t]);
            }

            var outp = new byte[px.Length];
            for (int y = 0; y < h; ++y)
                for (int x = 0; x < w; ++x)
                {
                    // o points at row h-1-y, so the output's first row is the drawing's bottom
                    // row.
                    int i = (y * w + x) * 4, o = ((h - 1 - y) * w + x) * 4;
                    float a = px[i + 3];
                    // Over stores colour premultiplied, so dividing by alpha restores straight
                    // colour. Pixels with near-zero alpha are written as black instead of being
                    // divided.
                    for (int k = 0; k < 3; ++k) outp[o + k] = B(a > 1e-4f ? px[i + k] / a : 0);
                    outp[o + 3] = B(a);
                }
            return outp;
        }

        /// <summary>
        /// Clamps to 0..1 and rounds to the nearest byte, so 0.5 gives 128.
        /// </summary>
        static byte B(float v) => (byte)(Math.Max(0f, Math.Min(1f, v)) * 255 + .5f);

        // An offset inside the border's total length, and the way the strip faces there.
        static void At(float d, float m, float bw, float bh, out float x, out float y, out float nx, out float ny)
        {
            // d runs clockwise from the top-left corner, and the normal always points into the
            // frame. With bw 1242, a d of 1300 lands on the right side 58 units down, facing left.
            nx = ny = 0;
            if (d < bw) { x = m + d; y = m; ny = 1; return; }           // top, facing down
            d -= bw; if (d < bh) { x = m + bw; y = m + d; nx = -1; return; }   // right, left
            d -= bh; if (d < bw) { x = m + bw - d; y = m + bh; ny = -1; return; } // bottom, up
            d -= bw; x = m; y = m + bh - d; nx = 1;                     // left, right
        }

        static void Over(float[] px, int i, float r, float g, float b, float a)
        {
            // This is a source-over blend onto a premultiplied buffer. Colour adds r*a and keeps
            // (1-a) of what was there, so an empty pixel given r 1 at a 0.5 ends with colour 0.5
            // and alpha 0.5.
            float t = 1 - a;
            px[i] = r * a + px[i] * t; px[i + 1] = g * a + px[i + 1] * t; px[i + 2] = b * a + px[i + 2] * t;
            px[i + 3] = a + px[i + 3] * t;
        }

        // A strand from one point to another, fading toward its far end.
        static void Line(float[] px, int w, int h, float x0, float y0, float x1, float y1, float half, float[] c, float lum, float alpha)
        {
            float dx = x1 - x0, dy = y1 - y0, len2 = dx * dx + dy * dy;
            // Only a box around the segment is visited, padded by the half-width and two pixels and
            // clamped to the image.
            int x0p = Math.Max(0, (int)(Math.Min(x0, x1) - half - 2)), x1p = Math.Min(w - 1, (int)(Math.Max(x0, x1) + half + 2));
            int y0p = Math.Max(0, (int)(Math.Min(y0, y1) - half - 2)), y1p = Math.Min(h - 1, (int)(Math.Max(y0, y1) + half + 2));

            for (int y = y0p; y <= y1p; ++y)
                for (int x = x0p; x <= x1p; ++x)
                {
                    float px0 = x + .5f - x0, py0 = y + .5f - y0;
                    // t is the pixel centre's projection onto the segment, clamped to its ends. A
                    // zero-length segment is treated as a dot at its start.
                    float t = len2 < 1e-6f ? 0 : Math.Max(0f, Math.Min(1f, (px0 * dx + py0 * dy) / len2));
                    float dxp = px0 - dx * t, dyp = py0 - dy * t;
                    // Coverage falls from 1 to 0 over the last pixel of the half-width, which
                    // anti-aliases the edge. The 1-0.5t factor then scales it down to half at the
                    // far end.
                    float cov = half + .5f - (float)Math.Sqrt(dxp * dxp + dyp * dyp);
                    if (cov <= 0) continue;
                    cov = Math.Min(1, cov) * alpha * (1 - .5f * t);
                    Over(px, (y * w + x) * 4, c[0] * lum, c[1] * lum, c[2] * lum, cov);
                }
        }
        static void Ball(float[] px, int w, int h, float cx, float cy, float r, float[] c)
        {
            // The box reaches four pixels past the dark halo, which ends at 1.25 times the radius.
            for (int y = Math.Max(0, (int)(cy - r * 1.25f - 4)); y <= Math.Min(h - 1, (int)(cy + r * 1.25f + 4)); ++y)
                for (int x = Math.Max(0, (int)(cx - r * 1.25f - 4)); x <= Math.Min(w - 1, (int)(cx + r * 1.25f + 4)); ++x)
                {
                    float nx = (x + .5f - cx) / r, ny = (y + .5f - cy) / r;
                    float dd = (float)Math.Sqrt(nx * nx + ny * ny);
                    int i = (y * w + x) * 4;
                    // shade is 1 inside 0.95 of the radius and 0 beyond 1.25, which darkens a rim
                    // around the bauble. Its strength is half the alpha already there, using at
                    // least 0.3, so the rim still shows on empty pixels.
                    float shade = Math.Max(0f, Math.Min(1f, (1.25f - dd) / .3f));
                    Over(px, i, 0, 0, 0, shade * .5f * Math.Max(px[i + 3], .3f));
                    // This is edge coverage in pixels: 1 inside the rim, 0.5 exactly on it and 0
                    // half a pixel outside.
                    float cov = Math.Max(0f, Math.Min(1f, (1 - dd) * r + .5f));
                    if (cov <= 0) continue;

                    // nz treats the disc as a sphere. lit is a diffuse term for a light up, left
                    // and in front, plus 0.25 ambient, giving 0.775 at the centre. spec adds a
                    // tight highlight on top of the colour, centred at -0.36, -0.4 of the radius
                    // with a peak of 0.8.
                    float nz = (float)Math.Sqrt(Math.Max(0, 1 - dd * dd));
                    float lit = .25f + .75f * Math.Max(0f, -.45f * nx - .55f * ny + .7f * nz);
                    float hx = nx + .36f, hy = ny + .4f;
                    float spec = (float)Math.Exp(-(hx * hx + hy * hy) * 22) * .8f;
                    Over(px, i, c[0] * lit + spec, c[1] * lit + spec, c[2] * lit + spec, cov);
                }
        }

        // The four flake shapes side by side as a 256 by 64 strip of alpha, one byte a
        // pixel: a soft disc, a clump of three, a six-armed star and a faint wide blur.
        internal static byte[] FlakeAlpha()
        {
            // Cell k occupies columns k*64 to k*64+63 of each 256-wide row.
            int c = FlakeCell, wi = c * FlakeKinds;
            var outp = new byte[wi * c];
            for (int k = 0; k < FlakeKinds; k++)
                for (int y = 0; y < c; ++y)
                    for (int x = 0; x < c; ++x)
                    {
                        // u and v map each pixel centre into -1..1 across the cell. Sm is a
                        // smoothstep, so the disc is solid out to 0.3 and gone by 0.85.
                        float u = (x + .5f) / c * 2 - 1, v = (y + .5f) / c * 2 - 1;
                        float dd = Len(u, v), a;
                        if (k == 0) a = Sm((.85f - dd) / .55f);
                        else if (k == 1) a = Math.Max(Sm((.5f - Len(u + .22f, v + .1f)) / .3f),
                                           Math.Max(Sm((.42f - Len(u - .28f, v + .2f)) / .3f),
                                                    Sm((.46f - Len(u - .02f, v - .3f)) / .3f)));
                        else if (k == 2)
                        {
                            // A six-armed star: the angle is folded into one arm, and two
                            // pairs of side branches are laid along it.
                            double A60 = Math.PI / 3, an = Math.Atan2(v, u);
                            // Subtracting the nearest multiple of 60 degrees folds every angle
                            // into -30..30 degrees, so one arm drawn along the x axis repeats six
                            // times.
                            an -= Math.Round(an / A60) * A60;
                            // r is the distance along the arm and s the distance from it; past an
                            // r of 0.88 the arm ends.
                            float r = dd * (float)Math.Cos(an), s = Math.Abs(dd * (float)Math.Sin(an));
                            float line = r < .88f ? s : 1;
                            float b = .24f;
                            float edge = 1;
                            foreach (var o in new[] { .38f, .62f })
                            {
                                // Each branch starts on the arm at o and runs outward at 60
                                // degrees to it. T is the distance along the branch, kept within
                                // 0.24, and edge is the distance from the branch line. Because s
                                // is absolute, branches appear on both sides.
                                float rr = r - o, T = rr * .5f + s * .866f;
                                if (T > 0 && T < b) edge = Math.Min(edge, Math.Abs(s * .5f - rr * .866f));
                            }
                            // Alpha is full within 0.03 of an arm or branch and falls to zero by
                            // 0.1.
                            a = Sm((.1f - Math.Min(line, edge)) / .07f);
                        }
                        else a = .7f * Sm((.95f - dd) / .9f);
                        outp[y * wi + k * c + x] = B(a);
                    }
            return outp;
        }
        static float Len(float x, float y) => (float)Math.Sqrt(x * x + y * y);
        /// <summary>
        /// Clamps to 0..1, then eases with 3t squared minus 2t cubed; 0.5 stays 0.5, and the ends
        /// have zero slope.
        /// </summary>
        static float Sm(float t) { t = Math.Max(0f, Math.Min(1f, t)); return t * t * (3 - 2 * t); }

        // One flake at time t: where it is on the screen, how it is turned and which
        // shape it shows. Nothing is stored; each is worked out from its index.
        static float Hash(int i, int k) { uint h = (uint)(i * 374761393 + k * 668265263 + 12251225); h = (h ^ (h >> 13)) * 1274126177; return ((h ^ (h >> 16)) & 0xFFFFFF) / 16777216f; }
        /// <summary>
        /// Hash mixes an index and a channel k into a repeatable value in [0,1) taken from its low
        /// 24 bits. Each flake property reads its own channel.
        /// </summary>
        internal static void Flake(int i, float t, float H, out float x, out float y, out float size, out float turn, out float alpha, out int kind)
        {
            // Indices at or above BackFlakes take a fixed look: the blur shape, size 22 to 35,
            // speed 62 to 86 and alpha 0.3 to 0.46. Below it, z from 0 to 1 drives size, speed and
            // alpha together, and the power of 1.4 makes low z more common.
            bool front = i >= BackFlakes;
            float z = front ? 1 : (float)Math.Pow(Hash(i, 1), 1.4); // nearer ones are fewer, larger and faster
            float speed = front ? 62 + 24 * Hash(i, 2) : 20 + 34 * z + 8 * Hash(i, 2);
            size = front ? 22 + 13 * Hash(i, 3) : 9 + 15 * z;

            float sky = H + 60;
            // Fall position wraps every sky = H+60 units, so y runs from -30 to H+30 and a flake
            // enters and leaves off-screen. For H 720, a start hash of 0.5 and speed 50, at t 10
            // py is 890, lap is 1 and y is 80.
            float py = Hash(i, 4) * sky + speed * t;
            int lap = (int)Math.Floor(py / sky);
            y = py - lap * sky - 30;

            // every lap starts somewhere new, and drifts about the width as it falls
            float ph = Hash(i, 5) * 6.28f, amp = 8 + 22 * Hash(i, 6);
            // Each lap takes a fresh base x from a channel keyed by lap, spread over -30 to 1310.
            // A sway of two sines, up to 1.4 times amp, is added to it.
            x = -30 + 1340 * Hash(i, 100 + lap) + amp * (float)(Math.Sin(t * (.35f + .4f * Hash(i, 7)) + ph) + .4 * Math.Sin(t * 1.1f + ph * 2));

            // Each flake starts at its own angle ph and spins at up to 0.6 radians a second in
            // either direction.
            turn = ph + t * (Hash(i, 8) - .5f) * 1.2f;
            alpha = front ? .3f + .16f * Hash(i, 9) : .38f + .47f * z;
            // Below BackFlakes, flakes with z above 0.55 are stars 60 percent of the time, and the
            // rest split evenly between the disc and the clump.
            kind = front ? 3 : z > .55f && Hash(i, 10) < .6f ? 2 : Hash(i, 11) < .5f ? 0 : 1;
        }

        // Six chimes, each three strikes of decaying partials at a random pitch, then
        // high-passed, normalised and faded out at the very end.
        internal static float[] Bells()
        {
            // With a fixed seed, the chime is the same on every call.
            var rnd = new System.Random(1225);
            var p = new float[Rate * 11 / 10]; // 1.1 s of sound
            // six chimes, the first of each three the loudest, each a little quieter than the last
            var beats = new float[] { 0, .11f, .20f, .37f, .48f, .57f };
            // 17,640 samples, inside a buffer of 48,510.
            int at = Rate * 2 / 5; // each strike rings for 0.4 s
            for (int b = 0; b < beats.Length; ++b)
            {
                // Beats 0 and 3 lead their groups at full weight and the others get 0.6, with a 7
                // percent drop per beat; beat 1 gets 0.558 and beat 5 gets 0.39.
                float amp = (b % 3 == 0 ? 1 : 0.6f) * (1 - b * .07f);
                for (int s = 0; s < 3; ++s)
                {
                    // Each strike gets a pitch between 2300 and 3300 Hz and random phases for its
                    // three partials.
                    float f = 2300 + 1000 * (float)rnd.NextDouble() // each strike at its own pitch
                            , a = 6 * (float)rnd.NextDouble(), b2 = 6 * (float)rnd.NextDouble(), c = 6 * (float)rnd.NextDouble();
                    // Onsets are jittered by up to 12 ms. The loop stops at the buffer end, though
                    // the latest possible strike finishes at 0.982 s, before the end.
                    int t0 = (int)((beats[b] + .012f * (float)rnd.NextDouble()) * Rate);
                    for (int i = 0; i < at && t0 + i < p.Length; ++i)
                    {
                        float t = i / (float)Rate;
                        double w = 2 * Math.PI * f * t;
                        // three partials, each dying away faster than the one before
                        double v = Math.Sin(w + a) * Math.Exp(-t * 18)
                                 + .6 * Math.Sin(1.63 * w + b2) * Math.Exp(-t * 26)
                                 + .45 * Math.Sin(2.31 * w + c) * Math.Exp(-t * 34)
                                 + .25 * (rnd.NextDouble() * 2 - 1) * Math.Exp(-t * 90); // the strike, gone by five hundredths
                        // Partials sit at 1, 1.63 and 2.31 times the pitch and decay at 18, 26 and
                        // 34 per second, while the noise burst decays at 90. Each strike is scaled
                        // by a third before being summed into the buffer.
                        p[t0 + i] += (float)(amp * v / 3);
                    }
                }
            }
            int up = 1764;
            // kfeed is about 0.808, which gives a one-pole low-pass near 1500 Hz. Subtracting its
            // output from each sample leaves the content above that, and the same pass tracks the
            // peak for normalising.
            float kfeed = (float)Math.Exp(-2 * Math.PI * 1500 / Rate);
            float low = 0, hiP = 0;
            for (int i = 0; i < p.Length; ++i)
            {
                // a one-pole low-pass taken away leaves only the high end
                low = (1 - kfeed) * p[i] + kfeed * low;
                p[i] -= low;
                hiP = Math.Max(hiP, Math.Abs(p[i]));
            }
            for (int i = 0; i < p.Length; ++i)
            {
                // This scales the peak to 0.8, and a silent buffer is left as is rather than
                // divided by zero. The last 1764 samples, 0.04 s, ramp linearly down, so the
                // buffer ends on exactly 0.
                if (hiP > 0) p[i] *= .8f / hiP;
                if (p.Length - 1 - i < up) p[i] *= (float)(p.Length - 1 - i) / up;
            }
            return p;
        }

        /// <summary>
        /// These are RGB triples from 0 to 1, picked by index in Tinsel. Balls needs at least two
        /// entries for the no-repeat loop to end.
        /// </summary>
        static readonly float[][] Greens = { new[]{.02f,.12f,.05f}, new[]{.04f,.24f,.09f}, new[]{.09f,.38f,.15f} };
        static readonly float[][] Glints = { new[]{.24f,.62f,.30f}, new[]{.8f,.86f,.84f}, new[]{1f,.74f,.28f}, new[]{.78f,.13f,.1f} };
        static readonly float[][] Balls  = { new[]{.74f,.08f,.07f}, new[]{.95f,.62f,.16f}, new[]{.7f,.76f,.8f} };
    }
}
