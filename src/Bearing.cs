/*
 * Computes the signed horizontal angle from the camera's forward direction to a target offset, for
 * turning the direction pointer; y is ignored throughout.
 */
using System;

namespace CombatCues
{
    /// <summary>
    /// Pure geometry on the camera's horizontal plane (x/z, y is up).
    /// </summary>
    public static class Bearing
    {
        const float MinDistance = 0.5f;

        /// <summary>
        /// Signed angle in degrees from forward to the direction of travel, positive to the right,
        /// in (-180, 180]. NaN when the attacker is right on top of us or the camera's forward
        /// vector has gone degenerate.
        /// </summary>
        public static float Degrees(float dx, float dz, float fx, float fz)
        {
            float fl = (float)Math.Sqrt(fx * fx + fz * fz);

            // Both checks compare squares, so the 0.5-unit minimum becomes 0.25 and the offset
            // needs no square root.
            if (fl < 0.01f || dx * dx + dz * dz < MinDistance * MinDistance)
                return float.NaN;

            fx /= fl;
            fz /= fl;

            // The cross product tells which side, the dot product how far ahead.
            float cross = dx * fz - dz * fx;
            float dot = dx * fx + dz * fz;

            // Example: forward (0, 1) and a target at (1, 0) give cross 1 and dot 0, so 90
            // degrees; straight behind gives 180.
            return (float)(Math.Atan2(cross, dot) * 180.0 / Math.PI);
        }
    }
}
