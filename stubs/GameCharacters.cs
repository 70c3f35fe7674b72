/*
 * Stand-in for the game's characters and the world around them, with the game's own names: creatures
 * that take damage and die, the humanoid who attacks and blocks, the local player, hits, trees and
 * rocks, the time of day and the centre message. Plain fields and the few working methods the mod's
 * deeds rest on; not the game. Methods the mod patches are kept from inlining, so the patches fire.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    /// <summary>The creature's localization token, e.g. "$enemy_troll".</summary>
    public string m_name = "";
    /// <summary>Full health.</summary>
    public float m_health = 10f;
    public bool m_boss;
    /// <summary>1 plus the creature's stars.</summary>
    public int m_level = 1;
    /// <summary>Null for players.</summary>
    public BaseAI m_baseAI;
    private float? m_currentHealth;

    public float GetHealth() => m_currentHealth ?? m_health;
    public void SetHealth(float health) => m_currentHealth = Math.Max(0f, health);
    public float GetMaxHealth() => m_health;
    public float GetHealthPercentage() => GetHealth() / GetMaxHealth();
    public bool IsDead() => GetHealth() <= 0f;
    public bool IsBoss() => m_boss;
    public int GetLevel() => m_level;
    public BaseAI GetBaseAI() => m_baseAI;

    /// <summary>A humanoid's block turns the blow aside; otherwise it takes health, and at none the character dies.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (IsDead()) return;
        if (this is Humanoid humanoid && humanoid.BlockAttack(hit, hit.GetAttacker())) return;
        SetHealth(GetHealth() - hit.GetTotalDamage());
        if (IsDead()) OnDeath();
    }

    protected virtual void OnDeath()
    {
    }
}

public class BaseAI : MonoBehaviour
{
    public bool m_alerted;

    public bool IsAlerted() => m_alerted;
}

public class Humanoid : Character
{
    /// <summary>Seconds since the guard went up; below 0 while not blocking.</summary>
    public float m_blockTimer = -1f;
    public Inventory m_inventory = new Inventory();
    public ItemDrop.ItemData m_rightItem;
    public ItemDrop.ItemData m_leftItem;

    public ItemDrop.ItemData LeftItem => m_leftItem;

    public Inventory GetInventory() => m_inventory;

    /// <summary>The right hand's item, else a bow or other weapon held in the left.</summary>
    public ItemDrop.ItemData GetCurrentWeapon()
    {
        if (m_rightItem != null) return m_rightItem;
        ItemDrop.ItemData.ItemType left = m_leftItem?.m_shared.m_itemType ?? ItemDrop.ItemData.ItemType.None;
        return left == ItemDrop.ItemData.ItemType.Bow || left == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft ? m_leftItem : null;
    }

    /// <summary>The shield in the left hand, else the weapon.</summary>
    public ItemDrop.ItemData GetCurrentBlocker() => m_leftItem ?? GetCurrentWeapon();

    /// <summary>Starts a swing or shot with the current weapon; its hits land through Damage.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartAttack(Character target, bool secondaryAttack) => GetCurrentWeapon() != null;

    /// <summary>Blocks while the guard is up and something is in hand to block with.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool BlockAttack(HitData hit, Character attacker) => m_blockTimer >= 0f && GetCurrentBlocker() != null;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public string m_playerName = "";
    public long m_playerID;
    public Heightmap.Biome m_currentBiome = Heightmap.Biome.Meadows;

    public string GetPlayerName() => m_playerName;
    public long GetPlayerID() => m_playerID;
    public Heightmap.Biome GetCurrentBiome() => m_currentBiome;

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnDeath()
    {
    }
}

public class Heightmap
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Ocean = 256,
        Mistlands = 512,
    }
}

public class HitData
{
    public DamageTypes m_damage;
    private Character m_attacker;

    public void SetAttacker(Character attacker) => m_attacker = attacker;
    public Character GetAttacker() => m_attacker;
    public float GetTotalDamage() => m_damage.GetTotalDamage();

    public struct DamageTypes
    {
        /// <summary>Plain physical damage; the others are the elements.</summary>
        public float m_damage, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public void Modify(float multiplier)
        {
            m_damage *= multiplier;
            m_fire *= multiplier;
            m_frost *= multiplier;
            m_lightning *= multiplier;
            m_poison *= multiplier;
            m_spirit *= multiplier;
        }

        public float GetTotalDamage() => m_damage + m_fire + m_frost + m_lightning + m_poison + m_spirit;
    }
}

public class TreeBase : MonoBehaviour
{
    public float m_health = 100f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit) => m_health -= hit.GetTotalDamage();
}

public class TreeLog : MonoBehaviour
{
    public float m_health = 60f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit) => m_health -= hit.GetTotalDamage();
}

public class MineRock : MonoBehaviour
{
    public float m_health = 100f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit) => m_health -= hit.GetTotalDamage();
}

public class EnvMan
{
    /// <summary>The time of day, from 0 at midnight to 1.</summary>
    public static float s_dayFraction = 0.5f;

    /// <summary>Night is before six in the morning and after six at night.</summary>
    public static bool IsNight() => s_dayFraction < 0.25f || s_dayFraction > 0.75f;
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2,
    }

    public static MessageHud instance;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>Shows the text on screen: here, one line on the console.</summary>
    public void ShowMessage(MessageType type, string text)
    {
        Console.WriteLine($"[{type}] {text}");
    }
}
