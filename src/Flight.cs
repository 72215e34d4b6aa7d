/*
 * Steps a projectile forward with fixed time steps under gravity and speed-proportional drag. It
 * can find when the projectile first passes within a radius of a point, or sample its path for
 * drawing. Both public methods share Step, so the prediction and the drawn path follow the same
 * motion.
 */
using System;
using System.Collections.Generic;

namespace CombatCues
{
    /// <summary>
    /// Flight arithmetic for projectiles, on plain vectors.
    ///
    /// Each step subtracts gravity from the vertical speed, then slows the velocity by
    /// speed*drag*dt, then advances the position.
    /// </summary>
    public static class Flight
    {
        /// <summary>
        /// First time the projectile's closest approach to <paramref name="point"/> is within
        /// <paramref name="radius"/>, in seconds from now, or -1 if it does not come that close
        /// within <paramref name="maxSteps"/>.
        ///
        /// Each step is tested as a segment rather than at its end point, so a fast projectile
        /// cannot step clean over the target.
        /// </summary>
        public static float TimeToReach(V3 pos, V3 vel, float gravity, float drag,
            float dt, int maxSteps, V3 point, float radius)
        {
            for (int i = 0; i < maxSteps; i++)
            {
                var next = Step(pos, ref vel, gravity, drag, dt);

                float along = ClosestOnSegment(pos, next, point, out float closest);

                // Example: with dt 0.02, a hit at 0.4 along the third step (i = 2) gives (2 + 0.4)
                // * 0.02 = 0.048 s.
                if (closest <= radius)
                    return (i + along) * dt;

                pos = next;
            }

            return -1f;
        }

        /// <summary>
        /// Sampled trajectory, for drawing: first entry is the start position at time 0, then a
        /// point every time travelled distance reaches <paramref name="spacing"/>, and the last
        /// step. Times are since the start.
        /// </summary>
        public static void Path(V3 pos, V3 vel, float gravity, float drag,
            float dt, int maxSteps, float spacing,
            List<(V3 pos, float time)> points)
        {
            // The list is cleared and refilled, so a caller can reuse one list across frames.
            points.Clear();
            points.Add((pos, 0f));

            var last = pos;

            for (int i = 0; i < maxSteps; i++)
            {
                pos = Step(pos, ref vel, gravity, drag, dt);

                // The last step is always added, so the path ends where the simulation stops even
                // if it moved less than spacing since the previous point.
                if ((pos - last).Length >= spacing || i == maxSteps - 1)
                {
                    points.Add((pos, (i + 1) * dt));
                    last = pos;
                }
            }
        }

        static V3 Step(V3 pos, ref V3 vel, float gravity, float drag, float dt)
        {
            vel = new V3(vel.X, vel.Y - gravity * dt, vel.Z);

            float speed = vel.Length;

            // Velocity is scaled by 1 - speed * drag * dt, so faster projectiles lose more speed
            // per step.
            if (speed > 0f)
                vel = vel - vel * (speed * drag * dt);

            return pos + vel * dt;
        }

        /// <returns>Parameter along a-b of the point closest to <paramref name="p"/>; <paramref name="dist"/> gets the distance.</returns>
        static float ClosestOnSegment(V3 a, V3 b, V3 p, out float dist)
        {
            var ab = b - a;
            float lengthSquared = V3.Dot(ab, ab);
            // A zero-length step has no direction, so the closest point is its start.
            float param = lengthSquared > 0f ? Math.Max(0f, Math.Min(1f, V3.Dot(p - a, ab) / lengthSquared)) : 0f;

            dist = (a + ab * param - p).Length;
            return param;
        }
    }
}
