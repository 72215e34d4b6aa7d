/*
 * Rasterises the two cue shapes into RGBA byte arrays. Each shape is a signed distance function in
 * a 100-unit square centred on the texture, negative inside. Draw samples it once per pixel centre
 * and turns the distance into fill coverage and into a wider outline coverage. Shapes are built by
 * combining simpler distances, with Min for union and Max for intersection.
 */
using System;
using UnityEngine;

namespace CombatCues
{
    /// <summary>
    /// The cue icons, drawn per pixel into a byte RGBA array from signed distance functions, so
    /// the edges come out anti-aliased at any size.
    ///
    /// The icons are greyscale: a white fill inside a dark rim. Colour comes from the Image that
    /// shows them.
    /// </summary>
    public static class Icons
    {
        const float Outline = 6f;

        const float Dark = 0.1f;

        /// <summary>
        /// A shield: a rounded box on top and a point at the bottom.
        /// </summary>
        public static byte[] Shield(int size)
        {
            return Draw(size, ShieldDistance);
        }

        /// <summary>
        /// A curved arrow: a thick arc over the top, with the head at its right-hand end pointing
        /// down and round.
        /// </summary>
        public static byte[] RollArrow(int size)
        {
            return Draw(size, ArrowDistance);
        }

        static byte[] Draw(int size, Func<float, float, float> distance)
        {
            var raw = new byte[size * size * 4];
            // Example: a 96-pixel texture gives scale 0.96, so one pixel is about 1.04 shape
            // units.
            float scale = size / 100f;
            float center = size * 0.5f;
            // One pixel in shape units: the width of the anti-aliased edge.
            float halfSoft = 1f / scale;

            for (int py = 0; py < size; py++)
            {
                for (int px = 0; px < size; px++)
                {
                    float x = px + 0.5f, y = py + 0.5f;
                    float u = (x - center) / scale, v = (y - center) / scale;

                    float d = distance(u, v);
                    // Coverage is 0.5 exactly on the edge and reaches 1 half a pixel inside.
                    float coverage = Clamp01(0.5f - d / halfSoft);              // the fill
                    float outline = Clamp01(0.5f - (d - Outline) / halfSoft);   // fill plus its rim

                    // Grey level of the fill over the dark rim, divided by the alpha so the colour
                    // is not premultiplied.
                    float luma = outline > 0f ? (coverage + Dark * (outline - coverage)) / outline : 0f;
                    int o = (py * size + px) * 4;

                    // Example: in the rim, coverage 0 and outline 1 give grey 0.1, byte 25; deep
                    // inside both are 1 and the grey is 1.
                    raw[o] = raw[o + 1] = raw[o + 2] = (byte)(255f * luma);
                    raw[o + 3] = (byte)(255f * outline);
                }
            }

            return raw;
        }

        static float ShieldDistance(float u, float v)
        {
            // Lower half: the lens where two circles overlap, meeting in a point at the bottom and
            // as wide as the upper half where the two join.
            const float offset = 11.666667f;
            const float radius = offset + 30f;
            // At v = 0 the lens spans u from -30 to 30, matching the box half-width, and the two
            // circles meet at v = -40, the bottom point; the Max with v keeps only the part below
            // the join.
            float tip = Math.Max(Math.Max(Circle(u, v, offset, 0f, radius), Circle(u, v, -offset, 0f, radius)), v);

            // Upper half: a rounded box cut off at the join.
            float top = Math.Max(RoundBox(u, v - 13f, 30f, 23f, 7f), -v);

            // The box, centred at v = 13 with half-height 23, runs from -10 to 36; the Max with -v
            // trims it to v >= 0 so it meets the lens exactly at the join.
            return Math.Min(tip, top);
        }

        static float ArrowDistance(float u, float v)
        {
            const float radius = 26f, half = 7f, start = 0.5235988f, end = 2.9670596f;

            u -= -6f;
            v -= -8f;

            // The shaft: an arc between the two angles, rounded at its far end.
            float angle = (float)Math.Atan2(v, u);
            // Inside the angle range the shaft is a ring of radius 26 and half-width 7, so 14
            // units thick; outside it, the distance to the end point gives a rounded cap.
            float arc = angle >= start && angle <= end
                ? Math.Abs((float)Math.Sqrt(u * u + v * v) - radius) - half
                : Point(u, v, radius * (float)Math.Cos(end), radius * (float)Math.Sin(end)) - half;

            // The head, at the start of the arc and pointing along it.
            float ex = radius * (float)Math.Cos(start), ey = radius * (float)Math.Sin(start);
            // (tx, ty) is the tangent at the start angle turned clockwise and (nx, ny) the outward
            // normal; the head's tip is 30 units along the tangent and its base 4 units behind the
            // arc end, 20 to each side.
            float tx = (float)Math.Sin(start), ty = -(float)Math.Cos(start);
            float nx = (float)Math.Cos(start), ny = (float)Math.Sin(start);
            float head = Triangle(u, v, ex + tx * 30f, ey + ty * 30f,
                ex + nx * 20f - tx * 4f, ey + ny * 20f - ty * 4f,
                ex - nx * 20f - tx * 4f, ey - ny * 20f - ty * 4f);

            return Math.Min(arc, head);
        }

        static float Circle(float u, float v, float cx, float cy, float r)
        {
            return Point(u, v, cx, cy) - r;
        }

        static float Point(float u, float v, float px, float py)
        {
            return (float)Math.Sqrt((u - px) * (u - px) + (v - py) * (v - py));
        }

        static float RoundBox(float u, float v, float hw, float hh, float round)
        {
            // du and dv are distances past the inner, unrounded box; outside it they give the
            // corner distance, inside it the larger negative one.
            float du = Math.Abs(u) - (hw - round), dv = Math.Abs(v) - (hh - round);
            float inX = Math.Max(du, 0f), inY = Math.Max(dv, 0f);

            return (float)(Math.Sqrt(inX * inX + inY * inY) + Math.Min(Math.Max(du, dv), 0f) - round);
        }

        /// <summary>Signed distance to a triangle: negative inside.</summary>
        static float Triangle(float px, float py, float ax, float ay, float bx, float by, float cx, float cy)
        {
            float abx = bx - ax, aby = by - ay, bcx = cx - bx, bcy = cy - by,
                cax = ax - cx, cay = ay - cy, apx = px - ax, apy = py - ay,
                bpx = px - bx, bpy = py - by, cpx = px - cx, cpy = py - cy;

            float d1 = SegmentDistanceSquared(apx, apy, abx, aby, out _, out _);
            float d2 = SegmentDistanceSquared(bpx, bpy, bcx, bcy, out _, out _);
            float d3 = SegmentDistanceSquared(cpx, cpy, cax, cay, out _, out _);

            // The sign of the cross product of two edges gives the winding, so the inside test
            // works for either vertex order.
            float winding = Math.Sign(abx * cay - aby * cax);
            float e0p = winding * (apx * aby - apy * abx), e1p = winding * (bpx * bcy - bpy * bcx),
                e2p = winding * (cpx * cay - cpy * cax);
            float q = (float)Math.Sqrt(Math.Min(d1, Math.Min(d2, d3)));

            // Inside when the point is on the same side of all three edges; the magnitude is
            // always the nearest edge distance.
            return (e0p <= 0f && e1p <= 0f && e2p <= 0f) || (e0p >= 0f && e1p >= 0f && e2p >= 0f) ? -q : q;
        }

        static float Clamp01(float f)
        {
            return f < 0f ? 0f : (f > 1f ? 1f : f);
        }

        /// <summary>
        /// Squared distance from a point, given relative to a segment's start, to the segment
        /// given as its edge vector; <paramref name="qx"/>, <paramref name="qy"/> get the offset
        /// from the closest point to the point.
        /// </summary>
        internal static float SegmentDistanceSquared(float vx, float vy, float ex, float ey, out float qx, out float qy)
        {
            float t = Clamp01((vx * ex + vy * ey) / (ex * ex + ey * ey));
            qx = vx - ex * t;
            qy = vy - ey * t;
            return qx * qx + qy * qy;
        }
    }
}
