/*
 * The answer a cue asks for, and one incoming hit as the cue sees it: when it lands, what answers
 * it, and where it comes from. Melee and Threats fill these in; Cue picks the soonest.
 */
namespace CombatCues
{
    /// <summary>
    /// Parry for a hit that can be blocked, roll for one that can only be dodged.
    /// </summary>
    public enum CueAction
    {
        Parry,
        Roll
    }

    /// <summary>
    /// One predicted hit on the local player.
    /// </summary>
    internal struct Threat
    {
        /// <summary>Game time at which the hit is predicted to land, in seconds.</summary>
        public float HitTime;

        public CueAction Action;

        /// <summary>
        /// What makes two frames' threats the same one, so NOW fires once per source: the
        /// Projectile for a shot, the Attack for a swing.
        /// </summary>
        public object Source;

        /// <summary>The prefab name that the timing log writes, e.g. "Greydwarf".</summary>
        public string Prefab;

        public Character Attacker;
    }
}
