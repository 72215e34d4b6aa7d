/*
 * The plug-in's start: BepInEx creates it, Awake binds the options from the plug-in's cfg file and
 * applies every Harmony patch in this assembly, and Update drives the per-frame parts for the local
 * player in order: dodge timing first, then the projectile predictions, then the cue that reads
 * both.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace CombatCues
{
    /// <summary>
    /// Entry point. The options are static, so every part reads them without a reference to the
    /// plug-in; they are read from BepInEx/config/combatcues.cfg, which lists each one after the
    /// first start.
    /// </summary>
    [BepInPlugin(Guid, "CombatCues", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        const string Guid = "combatcues";

        internal static ConfigEntry<int> ReactionMs;
        internal static ConfigEntry<float> WarnSeconds;
        internal static ConfigEntry<int> PulseMs;
        internal static ConfigEntry<float> IconSize;
        internal static ConfigEntry<Color> ParryColor;
        internal static ConfigEntry<Color> RollColor;
        internal static ConfigEntry<bool> ShowDirection;
        internal static ConfigEntry<bool> AdaptReaction;
        internal static ConfigEntry<int> DodgeInvulnDelayMs;
        internal static ConfigEntry<bool> TimingLog;

        internal static ManualLogSource Log;

        void Awake()
        {
            Log = Logger;

            ReactionMs = Config.Bind("Timing", "ReactionMs", 250,
                "Your reaction time in milliseconds; the NOW cue fires this much earlier, plus the time the answer needs.");
            WarnSeconds = Config.Bind("Timing", "WarnSeconds", 0.5f,
                "Seconds of faded WARN cue before NOW.");
            PulseMs = Config.Bind("Display", "PulseMs", 150,
                "Milliseconds the icon is drawn larger when NOW fires.");
            IconSize = Config.Bind("Display", "IconSize", 64f,
                "Icon size in pixels.");
            ParryColor = Config.Bind("Display", "ParryColor", new Color(1f, 0.8f, 0.2f, 1f),
                "Colour of the parry shield, RRGGBBAA.");
            RollColor = Config.Bind("Display", "RollColor", new Color(0.3f, 0.7f, 1f, 1f),
                "Colour of the roll arrow, RRGGBBAA.");
            ShowDirection = Config.Bind("Display", "ShowDirection", true,
                "Turn a pointer round the icon toward the attack.");
            AdaptReaction = Config.Bind("Learning", "AdaptReaction", true,
                "Learn your reaction time from how soon you block or dodge after the NOW cue.");
            DodgeInvulnDelayMs = Config.Bind("Learning", "DodgeInvulnDelayMs", 150,
                "Milliseconds from a dodge press to its invulnerability, until it has been measured.");
            TimingLog = Config.Bind("Debug", "TimingLog", false,
                "Log combat timings to BepInEx/CombatCues/timings.csv.");

            new Harmony(Guid).PatchAll();
        }

        void Update()
        {
            var player = Player.m_localPlayer;

            // Dodges first, so a dodge's invulnerability this frame is measured before the cue
            // uses the delay; Threats before Cue, which reads its soonest projectile.
            Dodges.Tick(player);
            Threats.Tick(player);
            Cue.Tick(player);
        }
    }
}
