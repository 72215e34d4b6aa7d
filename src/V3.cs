/*
 * A plain three-component vector for Flight's arithmetic, so the flight maths does not depend on
 * the engine's types and can be called from anywhere.
 */
namespace CombatCues
{
    /// <summary>
    /// Immutable x, y, z with the few operations that stepping a projectile needs; y is up.
    /// </summary>
    public struct V3
    {
        public readonly float X, Y, Z;

        public V3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>Euclidean length, e.g. 5 for (3, 4, 0).</summary>
        public float Length => (float)System.Math.Sqrt(X * X + Y * Y + Z * Z);

        public static float Dot(V3 a, V3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static V3 operator +(V3 a, V3 b) => new V3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static V3 operator -(V3 a, V3 b) => new V3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static V3 operator *(V3 a, float f) => new V3(a.X * f, a.Y * f, a.Z * f);
    }
}
