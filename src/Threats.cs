/*
 * Follows the projectiles that hostiles fire, through a Harmony postfix on Projectile.Setup. Each
 * frame Tick predicts every live projectile's flight with Flight.TimeToReach and keeps the soonest
 * one that reaches the player. The first arrival predicted for each projectile is kept, so Hits can
 * set it against the moment the hit really landed.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CombatCues
{
    /// <summary>
    /// Ranged threats: hostile projectiles whose predicted flight passes through the player.
    /// </summary>
    [HarmonyPatch(typeof(Projectile), nameof(Projectile.Setup))]
    internal static class Threats
    {
        /// <summary>The fixed step that projectiles move on, in seconds.</summary>
        const float StepSeconds = 0.02f;

        /// <summary>How far ahead a flight is followed: 200 steps of 0.02 s are 4 seconds.</summary>
        const int MaxSteps = 200;

        /// <summary>
        /// How close to the player's centre a projectile must pass to count as a hit, in world
        /// units; about a body's half-width.
        /// </summary>
        const float HitRadius = 0.6f;

        /// <summary>The game keeps the velocity private; Harmony's field reference reads it.</summary>
        static readonly AccessTools.FieldRef<Projectile, Vector3> Velocity =
            AccessTools.FieldRefAccess<Projectile, Vector3>("m_vel");

        /// <summary>Live hostile projectiles, with their owner and whether an arrival was predicted.</summary>
        static readonly List<(Projectile proj, Character owner, bool predicted)> _shots =
            new List<(Projectile, Character, bool)>();

        /// <summary>First predicted arrival per projectile, as game time, until Hits takes it.</summary>
        static readonly List<(Character owner, string prefab, float at)> _predictions =
            new List<(Character, string, float)>();

        /// <summary>The soonest projectile hit found by the last Tick, or null.</summary>
        internal static Threat? Soonest { get; private set; }

        static void Postfix(Projectile __instance, Character owner)
        {
            var player = Player.m_localPlayer;

            // Only shots from a hostile, as with swings in Hits.
            if (player == null || owner == null || !BaseAI.IsEnemy(owner, player))
                return;

            _shots.Add((__instance, owner, false));
        }

        internal static void Tick(Player p)
        {
            // Unity's null comparison drops projectiles that have hit or expired.
            _shots.RemoveAll(s => s.proj == null);
            Soonest = null;

            if (p == null)
                return;

            var target = ToV3(p.GetCenterPoint());

            for (int i = 0; i < _shots.Count; i++)
            {
                var shot = _shots[i];
                var proj = shot.proj;
                float t = Flight.TimeToReach(ToV3(proj.transform.position), ToV3(Velocity(proj)),
                    proj.m_gravity, proj.m_drag, StepSeconds, MaxSteps, target, HitRadius);

                // A shot that misses is no threat.
                if (t < 0f)
                    continue;

                float hitTime = Time.time + t;
                string prefab = Utils.GetPrefabName(proj.gameObject);

                if (!shot.predicted)
                {
                    _predictions.Add((shot.owner, prefab, hitTime));
                    _shots[i] = (proj, shot.owner, true);
                }

                if (!Soonest.HasValue || hitTime < Soonest.Value.HitTime)
                {
                    Soonest = new Threat
                    {
                        HitTime = hitTime,
                        Action = proj.m_blockable ? CueAction.Parry : CueAction.Roll,
                        Source = proj,
                        Prefab = prefab,
                        Attacker = shot.owner,
                    };
                }
            }
        }

        /// <summary>
        /// Takes the first predicted arrival of <paramref name="attacker"/>'s projectile, the one
        /// nearest to <paramref name="now"/>: with arrivals predicted at 5.0 and 6.0, a hit at 5.9
        /// takes 6.0. False when that attacker has none.
        /// </summary>
        internal static bool TakePrediction(Character attacker, float now, out string prefabName, out float reachedAt)
        {
            int best = -1;

            for (int i = 0; i < _predictions.Count; i++)
            {
                if (_predictions[i].owner == attacker &&
                    (best < 0 || System.Math.Abs(_predictions[i].at - now) < System.Math.Abs(_predictions[best].at - now)))
                    best = i;
            }

            prefabName = best >= 0 ? _predictions[best].prefab : null;
            reachedAt = best >= 0 ? _predictions[best].at : -1f;

            if (best >= 0)
                _predictions.RemoveAt(best);

            return best >= 0;
        }

        static V3 ToV3(Vector3 v) => new V3(v.x, v.y, v.z);
    }
}
