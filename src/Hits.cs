/*
 * Logs the two ends of an enemy attack on the local player. A Harmony postfix on Attack.Start
 * records when a nearby hostile began its attack and hands the attack to melee tracking. A prefix
 * on Character.RPC_Damage pairs each incoming hit with that record, with any projectile arrival
 * prediction and with the cue's flash time. The shared map keeps only the latest wind-up per
 * attacker, since each new attack overwrites the last.
 */
using System.Collections.Generic;
using HarmonyLib;

namespace CombatCues
{
    /// <summary>
    /// Hit observation: attack wind-ups and incoming damage, on the local player only. The
    /// timestamps per row are what the cue's lead gets checked against: how long after the
    /// wind-up the hit landed, and how long the player had been blocking by then.
    /// </summary>
    internal static class Hits
    {
        const float NearEnemy = 20f;
        const float MaxWindUp = 3f;

        static readonly AccessTools.FieldRef<Humanoid, float> BlockTimer =
            AccessTools.FieldRefAccess<Humanoid, float>("m_blockTimer");
        static readonly AccessTools.FieldRef<Player, bool> Invincible =
            AccessTools.FieldRefAccess<Player, bool>("m_dodgeInvincible");

        // Wind-up start per attacker, filled by the Attack.Start postfix and paired with the
        // inbound hit.
        static readonly Dictionary<Character, (float time, string anim)> _attackStart =
            new Dictionary<Character, (float, string)>();

        [HarmonyPatch(typeof(Attack), nameof(Attack.Start))]
        static class AttackStart
        {
            static void Postfix(Attack __instance, Humanoid character, ItemDrop.ItemData weapon, bool __result)
            {
                var player = Player.m_localPlayer;

                // Only attacks that actually started, from a character that is not a player,
                // count.
                if (!__result || player == null || character == null || character == player ||
                    character.IsPlayer())
                    return;

                float dist = UnityEngine.Vector3.Distance(
                    character.transform.position, player.transform.position);

                // Beyond 20 units or from a non-hostile, the attack is neither recorded nor passed
                // to Melee.
                if (dist > NearEnemy || !BaseAI.IsEnemy(character, player))
                    return;

                _attackStart[character] = (UnityEngine.Time.time, __instance.m_attackAnimation);

                CombatLog.Write("enemy_attack",
                    Utils.GetPrefabName(character.gameObject),
                    string.Format("{0} {1}", __instance.m_attackAnimation, __instance.m_attackType),
                    dist);
                Melee.Started(character, __instance, weapon, player);
            }
        }

        [HarmonyPatch(typeof(Character), "RPC_Damage")]
        static class PlayerHit
        {
            /// <summary>
            /// As a prefix it sees the player's blocking, dodge and invulnerability state before
            /// this damage is processed.
            /// </summary>
            static void Prefix(Character __instance, HitData hit)
            {
                if (__instance != Player.m_localPlayer || hit == null)
                    return;

                // The check above guarantees the cast: only the local player, a Player, gets here.
                var player = (Player)__instance;
                var attacker = hit.GetAttacker();
                string prefab = attacker != null ? Utils.GetPrefabName(attacker.gameObject) : "?";

                float sinceWindUp = float.NaN;
                string anim = "";

                // A wind-up older than MaxWindUp (3 s) is treated as unrelated, so that column
                // stays empty.
                if (attacker != null && _attackStart.TryGetValue(attacker, out var start) &&
                    UnityEngine.Time.time - start.time <= MaxWindUp)
                {
                    sinceWindUp = UnityEngine.Time.time - start.time;
                    anim = start.anim;
                }

                // Projectile predicted vs actual arrival time on the same hit.
                string proj = "";
                float projError = float.NaN;

                if (hit.m_ranged && Threats.TakePrediction(attacker, UnityEngine.Time.time,
                        out string prefabName, out float reachedAt))
                {
                    proj = " proj=" + prefabName;
                    // Positive means the hit arrived later than predicted, e.g. 0.05 when it
                    // landed 50 ms after reachedAt.
                    projError = UnityEngine.Time.time - reachedAt;
                }

                string detail = string.Format("{0} {1} ", hit.m_hitType, hit.m_damage.GetMajorityDamageType()) +
                    (hit.m_ranged ? "ranged" : "melee") +
                    (hit.m_blockable ? " blockable" : "") +
                    (hit.m_dodgeable ? " dodgeable" : "") +
                    (player.IsBlocking() ? " BLOCKING" : "") +
                    (player.InDodge() ? " IN_DODGE" : "") +
                    (Invincible(player) ? " INVINCIBLE" : "") +
                    proj;

                // Time since the cue fired, at the moment of impact.
                float cueLead = Cue.FlashTime >= 0f ? UnityEngine.Time.time - Cue.FlashTime : float.NaN;

                // Column a is seconds since the wind-up, b the block timer while blocking, and c
                // the projectile's arrival error for ranged hits or the time since the last cue
                // otherwise; NaN columns are written empty.
                CombatLog.Write("player_hit", prefab, anim + " " + detail,
                    sinceWindUp,
                    player.IsBlocking() ? BlockTimer(player) : float.NaN,
                    hit.m_ranged ? projError : cueLead);
            }
        }
    }
}
