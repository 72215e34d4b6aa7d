/*
 * Does the game's part around the plug-in, as BepInEx and Unity would: loads the plug-in once, makes
 * a small world (the local player at the origin facing +z, a camera behind it, the enemy HUD), and
 * runs frames. Each frame advances game time, lets the caller's due events happen, moves the
 * projectiles and lands those that reach the player, runs the block timer, then calls the plug-in's
 * Update and the HUD's LateUpdate. The cue's objects under the HUD root are read back from here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CombatCues;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// One world around the plug-in. The plug-in itself is loaded only once per process, as the
    /// game loads it once; a new world gets a new local player, camera and HUD.
    /// </summary>
    internal sealed class Host
    {
        /// <summary>Unity's fixed step, at which this host also runs its frames.</summary>
        internal const float FrameSeconds = 0.02f;

        /// <summary>How near the player's centre a projectile lands, in world units.</summary>
        const float Reach = 0.5f;

        static GameObject _loader;

        readonly List<(Projectile proj, Character owner)> _shots = new List<(Projectile, Character)>();

        internal readonly Player Player;
        internal readonly Camera Camera;
        internal readonly EnemyHud Hud;

        internal Host()
        {
            if (_loader == null)
            {
                // As BepInEx does: a GameObject of its own, and AddComponent wakes the plug-in.
                _loader = new GameObject("BepInEx_Manager");
                _loader.AddComponent<Plugin>();
            }

            Player = new GameObject("Player(Clone)").AddComponent<Player>();
            Player.m_localPlayer = Player;

            Camera = new GameObject("Main Camera").AddComponent<Camera>();
            Camera.transform.position = new Vector3(0f, 2f, -4f);
            Camera.main = Camera;

            Hud = new GameObject("EnemyHud").AddComponent<EnemyHud>();
            Hud.m_hudRoot = new GameObject("HudRoot");
            global::Hud.m_userHidden = false;
        }

        internal Humanoid Enemy(string name, Vector3 at, bool friendly)
        {
            var enemy = new GameObject(name + "(Clone)").AddComponent<Humanoid>();
            enemy.transform.position = at;
            if (friendly)
                enemy.m_faction = Character.Faction.Players;
            return enemy;
        }

        internal bool Swing(Humanoid attacker, bool blockable) =>
            new Attack().Start(attacker, new ItemDrop.ItemData { m_shared = { m_blockable = blockable } });

        /// <summary>Fires from 1.5 above the shooter's feet; an arrow's gravity, no drag.</summary>
        internal Projectile Shoot(Character shooter, Vector3 velocity, bool blockable)
        {
            var proj = new GameObject("bow_projectile(Clone)").AddComponent<Projectile>();
            proj.m_gravity = 5f;
            proj.m_blockable = blockable;
            proj.transform.position = shooter.transform.position + Vector3.up * 1.5f;
            proj.Setup(shooter, velocity);
            _shots.Add((proj, shooter));
            return proj;
        }

        /// <summary>The attacker's hit reaches the player, as the game's damage call.</summary>
        internal void Hit(Character attacker, bool ranged) =>
            Player.RPC_Damage(0L, new HitData
            {
                m_attacker = attacker,
                m_ranged = ranged,
                m_blockable = true,
                m_dodgeable = true,
                m_hitType = HitData.HitType.EnemyHit,
                m_damage = { m_slash = 10f, m_pierce = ranged ? 20f : 0f },
            });

        internal void Block(bool up)
        {
            Player.m_blocking = up;
            Player.m_blockTimer = 0f;
        }

        internal void Frame(Action due = null)
        {
            Time.time += FrameSeconds;
            due?.Invoke();

            foreach (var shot in _shots.ToArray())
            {
                if (shot.proj == null)
                    continue;
                shot.proj.gameObject.SendMessage("FixedUpdate");
                if (Vector3.Distance(shot.proj.transform.position, Player.GetCenterPoint()) <= Reach)
                {
                    Hit(shot.owner, true);
                    UnityEngine.Object.Destroy(shot.proj.gameObject);
                }
            }
            _shots.RemoveAll(s => s.proj == null);

            if (Player.IsBlocking())
                Player.m_blockTimer += FrameSeconds;

            _loader.SendMessage("Update");
            Hud.gameObject.SendMessage("LateUpdate");
        }

        /// <summary>The cue under the HUD root, or null before the plug-in has built it.</summary>
        internal RectTransform CueRect => (RectTransform)Hud.m_hudRoot.transform.Find("CombatCues_Cue");

        internal Image Part(string name) => CueRect.Find(name).gameObject.GetComponent<Image>();

        /// <summary>
        /// What the screen shows, e.g. "CombatCues_Shield alpha 0.5 size 64 at (960, 593)
        /// pointer 90", the pointer in degrees to the right, or "hidden".
        /// </summary>
        internal string Screen()
        {
            if (CueRect == null || !CueRect.gameObject.activeSelf)
                return "hidden";

            var icon = Part("Icon");
            var notch = Part("Notch");
            return string.Format(CultureInfo.InvariantCulture, "{0} alpha {1:0.##} size {2:0.#} at ({3:0}, {4:0}) pointer {5}",
                icon.sprite.texture.name, icon.color.a, CueRect.sizeDelta.x, CueRect.position.x, CueRect.position.y,
                notch.enabled ? (-notch.rectTransform.localRotation.eulerAngles.z).ToString("0", CultureInfo.InvariantCulture) : "off");
        }
    }
}
