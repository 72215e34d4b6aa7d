/*
 * Keeps an exponentially smoothed reaction time in seconds, seeded from a starting guess and moved
 * toward each accepted measurement.
 */
using System;

namespace CombatCues
{
    /// <summary>
    /// The player's real answer times, smoothed. The lead is computed against this rather than a
    /// fixed number, so the cue fires as early as this player actually needs.
    /// </summary>
    public sealed class ReactionTracker
    {
        public const float Min = 0.10f;
        public const float Max = 0.80f;

        const float Blend = 0.3f;

        public float Value { get; private set; }
        public int Samples { get; private set; }

        public ReactionTracker(float initial)
        {
            // The seed is clamped, not dropped: an initial 1.0 becomes 0.8.
            Value = Clamp(initial);
        }

        /// <summary>
        /// Fold in one measured answer. Anything outside Min..Max is dropped outright rather
        /// than clamped: a long gap between a cue and the next key press is not a slow reaction,
        /// the player looked away, and folding it in would skew the lead.
        /// </summary>
        public void Add(float seconds)
        {
            if (seconds < Min || seconds > Max)
                return;

            // Each sample moves the value 30% of the way, so 0.30 with a 0.20 sample becomes 0.27.
            Value += (seconds - Value) * Blend;
            // Counts only samples that passed the range check above.
            Samples++;
        }

        static float Clamp(float v) => Math.Max(Min, Math.Min(Max, v));
    }
}
