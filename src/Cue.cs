/*
 * Picks the earliest threat each frame from the projectile and melee sources, turns its time to
 * impact into a cue phase through CueClock, and exposes phase, action and threat for the icon to
 * read. When the phase first reaches NOW for a given source, it stamps FlashTime. WatchAnswer then
 * looks for the player's block or dodge after that stamp and feeds the gap into the reaction
 * estimate. That estimate in turn shifts the lead used on later frames.
 */
using UnityEngine;

namespace CombatCues
{
    /// <summary>
    /// The driver. Each frame it takes the soonest threat, works out how long the player needs to
    /// answer it, and publishes the phase, the action and the threat.
    ///
    /// The lead time depends on the answer: a parry needs the reaction time plus half the parry
    /// window, while a roll also has to wait out the delay before its invulnerability starts, so
    /// a roll gets the bigger lead.
    /// </summary>
    internal static class Cue
    {
        static ReactionTracker _reaction;

        internal static CuePhase Phase { get; private set; }
        internal static CueAction Action { get; private set; }
        internal static Threat? Current { get; private set; }

        /// <summary>
        /// Time the NOW cue last fired, or -1 if it never has. The icon pulses for a moment after
        /// it so the transition to NOW reads even when the player already reacted to the warning.
        /// </summary>
        internal static float FlashTime { get; private set; } = -1f;

        /// <summary>
        /// Created on first use from the configured milliseconds at that moment, e.g. 250 becomes
        /// 0.25 s; this getter and WatchAnswer create it the same way.
        /// </summary>
        internal static float Reaction =>
            (_reaction ?? (_reaction = new ReactionTracker(Plugin.ReactionMs.Value / 1000f))).Value;

        internal static void Tick(Player p)
        {
            // Projectiles and melee swings both count; whichever lands first wins.
            Threat? t = Threats.Soonest;
            Threat? melee = Melee.Soonest;
            // Melee replaces the projectile only when strictly earlier, so on a tie the projectile
            // stays.
            if (melee.HasValue && (!t.HasValue || melee.Value.HitTime < t.Value.HitTime))
                t = melee;

            var phase = CuePhase.None;

            if (t.HasValue && p != null)
            {
                float lead = CueClock.Lead(t.Value.Action, Reaction, Dodges.InvulnDelay);
                // Example: a reaction of 0.3 s gives a parry lead of 0.425 s, so with 0.5 warn
                // seconds a hit 0.9 s away is WARN and one 0.4 s away is NOW.
                phase = CueClock.Phase(t.Value.HitTime - Time.time, lead, Plugin.WarnSeconds.Value);
                Action = t.Value.Action;

                // NOW fires once per source, so the same threat does not restart the pulse.
                if (phase == CuePhase.Now)
                {
                    if (FlashTime < 0f || _flashSource != t.Value.Source)
                    {
                        FlashTime = Time.time;
                        _flashAction = t.Value.Action;
                        _flashSource = t.Value.Source;
                        CombatLog.Write("cue_now", t.Value.Prefab, t.Value.Action.ToString(),
                            t.Value.HitTime - Time.time, lead, Reaction);
                    }
                }
            }

            Phase = phase;
            // Readers never see a threat that is outside cue range.
            Current = phase == CuePhase.None ? (Threat?)null : t;

            WatchAnswer(p);
        }

        /// <summary>
        /// The reaction estimate is refined from what the player actually does: after the cue
        /// fires, the first dodge press or block raise is the player answering.
        /// </summary>
        static void WatchAnswer(Player p)
        {
            if (p == null)
                return;

            bool blocking = p.IsBlocking();
            float answerTime = -1f;

            if (blocking && !_wasBlocking && _flashAction == CueAction.Parry)
                answerTime = Time.time;
            else if (_flashAction == CueAction.Roll && Dodges.LastPress > FlashTime)
                answerTime = Dodges.LastPress;

            // Stored before the early returns below, so the next frame's rising-edge test always
            // compares with this frame.
            _wasBlocking = blocking;

            // Ignore answers with no cue before them, and the same answer seen twice.
            if (answerTime < 0f || FlashTime < 0f || answerTime == _answeredPress)
                return;

            float seconds = answerTime - FlashTime;

            // A gap beyond AnswerWindow is not learned; gaps inside it still pass
            // ReactionTracker's own range check.
            if (seconds < 0f || seconds > AnswerWindow)
                return;

            _answeredPress = answerTime;

            if (Plugin.AdaptReaction.Value)
                (_reaction ?? (_reaction = new ReactionTracker(Plugin.ReactionMs.Value / 1000f))).Add(seconds);

            CombatLog.Write("reaction", "", _flashAction.ToString(), seconds, Reaction, float.NaN);
        }

        // Only presses this soon after the cue count: anything later is a follow-up, not
        // an answer.
        const float AnswerWindow = 1f;

        static bool _wasBlocking;
        static CueAction _flashAction;
        static object _flashSource;
        static float _answeredPress = -1f;
    }
}
