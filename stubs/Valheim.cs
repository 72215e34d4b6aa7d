/*
 * Stand-in for the game's own assembly: the characters, attacks, hits, projectiles, HUD and utilities
 * that the plug-in patches or reads, with the names and parameter names that its patches bind to.
 * Not the game: no animation, physics or network. What the game decides for itself (blocking, the
 * dodge's invulnerability, who is hit) the host sets. Patched methods are kept from inlining, so a
 * Harmony patch on one is always reached.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public enum Faction { Players, ForestMonsters }

    public Faction m_faction = Faction.ForestMonsters;

    public virtual bool IsPlayer() => false;

    public Vector3 GetTopPoint() => transform.position + Vector3.up * 1.8f;

    public Vector3 GetCenterPoint() => transform.position + Vector3.up * 0.9f;

    /// <summary>The game applies the damage here; the stand-in only takes the call.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit)
    {
    }
}

public class Humanoid : Character
{
    /// <summary>Both set by the host: whether the block is up, and for how long it has been.</summary>
    public bool m_blocking;
    public float m_blockTimer;

    public bool IsBlocking() => m_blocking;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    /// <summary>The dodge's invulnerability, which the host turns on and off.</summary>
    public bool m_dodgeInvincible;

    public Player()
    {
        m_faction = Faction.Players;
    }

    public override bool IsPlayer() => true;

    /// <summary>In a roll for as long as its invulnerability lasts.</summary>
    public bool InDodge() => m_dodgeInvincible;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Dodge(Vector3 dodgeDir)
    {
    }
}

public static class BaseAI
{
    public static bool IsEnemy(Character a, Character b) => a.m_faction != b.m_faction;
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public class SharedData
        {
            public bool m_blockable;
        }
    }
}

public class Attack
{
    public enum AttackType { Horizontal, Vertical, Projectile }

    public string m_attackAnimation = "swing";
    public AttackType m_attackType;

    /// <summary>An attack starts when there is a weapon to swing.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Start(Humanoid character, ItemDrop.ItemData weapon) => weapon != null;
}

public class HitData
{
    public enum HitType { Undefined, EnemyHit }
    public enum DamageType { Blunt, Slash, Pierce }

    public struct DamageTypes
    {
        public float m_blunt, m_slash, m_pierce;

        /// <summary>The largest of the three; a tie goes to the first.</summary>
        public DamageType GetMajorityDamageType() =>
            m_blunt >= m_slash && m_blunt >= m_pierce ? DamageType.Blunt : m_slash >= m_pierce ? DamageType.Slash : DamageType.Pierce;
    }

    public bool m_ranged;
    public bool m_blockable;
    public bool m_dodgeable;
    public HitType m_hitType;
    public DamageTypes m_damage;
    public Character m_attacker;

    public Character GetAttacker() => m_attacker;
}

public class Projectile : MonoBehaviour
{
    public float m_gravity;
    public float m_drag;
    public bool m_blockable;

    Vector3 m_vel;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Character owner, Vector3 velocity)
    {
        m_vel = velocity;
    }

    /// <summary>Gravity, then drag of speed * drag * dt, then the position, on the fixed step.</summary>
    void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        m_vel.y -= m_gravity * dt;
        m_vel = m_vel - m_vel * (m_vel.magnitude * m_drag * dt);
        transform.position = transform.position + m_vel * dt;
    }
}

public class EnemyHud : MonoBehaviour
{
    public GameObject m_hudRoot;

    /// <summary>Places the enemies' health bars in the game; here only the plug-in's postfix runs.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void LateUpdate()
    {
    }
}

public static class Hud
{
    public static bool m_userHidden;

    public static bool IsUserHidden() => m_userHidden;
}

public static class Utils
{
    public static Camera GetMainCamera() => Camera.main;

    public static string GetPrefabName(GameObject go) => go.name.Replace("(Clone)", "");

    /// <summary>
    /// A pinhole projection: x and y in pixels from the screen's lower left, z the depth ahead of
    /// the camera, so a point behind it gets z &lt;= 0. Example: a point straight ahead lands at
    /// the screen's centre.
    /// </summary>
    public static Vector3 WorldToScreenPointScaled(Camera cam, Vector3 p)
    {
        var f = cam.transform.forward;
        var right = Vector3.Cross(Vector3.up, f);
        right = right * (1f / right.magnitude);
        var up = Vector3.Cross(f, right);
        var d = p - cam.transform.position;
        float z = Vector3.Dot(d, f);
        float focal = cam.pixelHeight * 0.5f / (float)Math.Tan(cam.fieldOfView * Math.PI / 360.0);
        return new Vector3(cam.pixelWidth * 0.5f + Vector3.Dot(d, right) * focal / z,
            cam.pixelHeight * 0.5f + Vector3.Dot(d, up) * focal / z, z);
    }
}
