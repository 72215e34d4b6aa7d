/*
 * Turns a threat's time to impact into a cue phase, given a lead that depends on whether the
 * answer is a parry or a roll; Cue calls Lead and then Phase each frame.
 */
namespace CombatCues
{
    /// <summary>
    /// When the cue should fire: nothing, then WARN while the hit is near, then NOW once only the
    /// lead the player needs to answer it is left.
    /// </summary>
    public static class CueClock
    {
        /// <summary>
        /// Width of the parry window in seconds. The parry lead adds half of it to the reaction
        /// time.
        /// </summary>
        public const float ParryWindow = 0.25f;

        /// <summary>
        /// How far ahead of the hit the NOW cue fires, in seconds: the reaction time plus half the
        /// parry window for a parry, or plus the delay before invulnerability starts for a roll.
        /// </summary>
        public static float Lead(CueAction action, float reaction, float dodgeInvulnDelay)
        {
            switch (action)
            {
                // Example: a reaction of 0.3 s gives 0.3 + 0.125 = 0.425 s.
                case CueAction.Parry: return reaction + ParryWindow / 2f;
                case CueAction.Roll:  return reaction + dodgeInvulnDelay;
                // Any other action gets no lead, so WARN covers the last warnSeconds and NOW needs
                // a time to hit of exactly zero.
                default:              return 0f;
            }
        }

        /// <summary>
        /// Phase for a threat whose hit lands in <paramref name="timeToHit"/> seconds.
        ///
        /// WARN means "it is coming" and NOW means "do it now". A threat already inside the lead
        /// goes straight to NOW without passing through WARN; one that has already landed is
        /// nothing.
        /// </summary>
        public static CuePhase Phase(float timeToHit, float lead, float warnSeconds)
        {
            // A time of exactly zero is not negative, so it still reads as NOW.
            if (timeToHit < 0f)
                return CuePhase.None;

            // Both bounds are inclusive: a hit exactly lead seconds away is NOW, and one exactly
            // lead + warnSeconds away is WARN.
            if (timeToHit <= lead)
                return CuePhase.Now;

            if (timeToHit <= lead + warnSeconds)
                return CuePhase.Warn;

            return CuePhase.None;
        }
    }

    /// <summary>
    /// Nothing until a threat is inside Lead + WarnSeconds, then WARN, then NOW once the lead is
    /// spent.
    /// </summary>
    public enum CuePhase
    {
        None,
        Warn,
        Now
    }
}
