/*
 * Keeps the melee swings that Hits reports, one per attacker, and hands Cue the soonest one whose
 * hit is still ahead. A swing's hit time is its start plus a fixed wind-up, since the game does not
 * say when the blow will land.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CombatCues
{
    /// <summary>
    /// Melee threats: swings by nearby hostiles, from the start of the swing to its hit.
    /// </summary>
    internal static class Melee
    {
        /// <summary>
        /// Time from the start of a swing to its hit, in seconds: a swing started at 10.0 lands at
        /// 10.8.
        /// </summary>
        const float WindUp = 0.8f;

        // Keyed by attacker, so an attacker's newest swing replaces its last.
        static readonly Dictionary<Character, Threat> _swings = new Dictionary<Character, Threat>();
        static readonly List<Character> _done = new List<Character>();

        /// <summary>
        /// Records a swing that Hits has already checked: started, hostile and within range of
        /// <paramref name="player"/>.
        /// </summary>
        internal static void Started(Character attacker, Attack attack, ItemDrop.ItemData weapon, Player player)
        {
            // A bow's draw is an attack too, but what hits is the arrow, which Threats follows.
            if (attack.m_attackType == Attack.AttackType.Projectile)
                return;

            _swings[attacker] = new Threat
            {
                HitTime = Time.time + WindUp,
                Action = weapon.m_shared.m_blockable ? CueAction.Parry : CueAction.Roll,
                Source = attack,
                Prefab = Utils.GetPrefabName(attacker.gameObject),
                Attacker = attacker,
            };
        }

        /// <summary>
        /// The earliest swing whose hit is still ahead and whose attacker still exists, or null.
        /// Swings whose hit has passed are dropped here.
        /// </summary>
        internal static Threat? Soonest
        {
            get
            {
                Threat? best = null;
                _done.Clear();

                foreach (var swing in _swings)
                {
                    // A hit exactly now is still ahead: CueClock reads a time to hit of zero as NOW.
                    if (swing.Value.HitTime < Time.time)
                        _done.Add(swing.Key);
                    else if (swing.Key != null && (!best.HasValue || swing.Value.HitTime < best.Value.HitTime))
                        best = swing.Value;
                }

                foreach (var attacker in _done)
                    _swings.Remove(attacker);

                return best;
            }
        }
    }
}
