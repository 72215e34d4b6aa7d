/*
 * Learns how long after a dodge press the local player's invulnerability flag turns on, and
 * records the newest press for Cue's reaction tracking. A Harmony prefix on Player.Dodge stamps
 * the press. Tick, polled each frame, watches the private flag for its rising and falling edges
 * and pairs a rise with the pending press.
 */
using HarmonyLib;
using UnityEngine;

namespace CombatCues
{
    /// <summary>
    /// The dodge's invulnerability delay, measured rather than assumed.
    ///
    /// You are not invulnerable the moment you press dodge: the invulnerability starts a little
    /// later, while you are already rolling, and a hit that lands before then still connects.
    ///
    /// This watches the local player's invulnerability flag and measures the gap from the dodge
    /// press to the first invulnerable frame. Until the first measurement the configured value is
    /// used.
    /// </summary>
    [HarmonyPatch(typeof(Player), "Dodge")]
    internal static class Dodges
    {
        /// <summary>
        /// Falls back to the configured milliseconds, e.g. 150 gives 0.15 s, until a gap has been
        /// measured.
        /// </summary>
        internal static float InvulnDelay =>
            _delay >= 0f ? _delay : Plugin.DodgeInvulnDelayMs.Value / 1000f;

        /// <summary>
        /// Reads a private field by name through Harmony's field reference.
        /// </summary>
        static readonly AccessTools.FieldRef<Player, bool> Invincible =
            AccessTools.FieldRefAccess<Player, bool>("m_dodgeInvincible");

        static float _pressTime = -1f;
        static float _invulnStart = -1f;
        static bool _wasInvincible;

        /// <summary>Measured delay in seconds, or -1 until the first measurement.</summary>
        static float _delay = -1f;

        /// <summary>Time of the newest dodge press by the local player, or -1 if none yet.</summary>
        internal static float LastPress { get; private set; } = -1f;

        static void Prefix(Player __instance)
        {
            // Other players' dodges are ignored; only the local player's feed the cue.
            if (__instance != Player.m_localPlayer) return;

            float now = Time.time;
            LastPress = now;

            _pressTime = now;
            CombatLog.Write("dodge_press", "", "");
        }

        /// <remarks>
        /// Polled each frame: the flip of the invulnerability flag is what is measured.
        /// </remarks>
        internal static void Tick(Player p)
        {
            if (p == null)
                return;

            bool invincible = Invincible(p);

            if (invincible && !_wasInvincible)
            {
                _invulnStart = Time.time;

                // Only a start that followed a press recently is a dodge; anything else must not
                // be learned as a delay.
                if (_pressTime >= 0f && Time.time - _pressTime < 1f)
                {
                    // Example: a first gap of 0.12 s is taken as is; a next gap of 0.22 s then
                    // gives 0.12 + 0.3 * 0.10 = 0.15 s.
                    float measured = Time.time - _pressTime;

                    // The first measurement replaces the configured value outright; later ones
                    // are blended in.
                    _delay = _delay < 0f ? measured : Mathf.Lerp(_delay, measured, 0.3f);
                    CombatLog.Write("dodge_invuln_start", "", "", measured, _delay);
                }

                // Consume the press either way, so a later invulnerability start does not pair
                // with it and log a bogus gap.
                _pressTime = -1f;
            }
            else if (!invincible && _wasInvincible && _invulnStart >= 0f)
            {
                // Logs how long the invulnerability lasted; a falling edge is only paired with a
                // rise that this tick saw.
                CombatLog.Write("dodge_invuln_end", "", "", Time.time - _invulnStart);
                _invulnStart = -1f;
            }

            // Stored every frame so each edge is seen exactly once.
            _wasInvincible = invincible;
        }
    }
}
