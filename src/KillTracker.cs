/*
 * Records what the local player does with each weapon and shield, on the item that did it: attacks
 * and the attacks that hit, hits on creatures, trees and rocks, blocks and parries, the bearer's
 * death, and kills. A kill is credited in Tick, once a creature the player struck is found dead,
 * to the weapon of the last blow and with the facts of that blow. Each deed goes through Remember,
 * which engraves a found weapon, passes the namer on, saves the tallies, keeps the held name up and
 * announces a new name. With DamageBonus on, the player's hits are raised by the weapon's epithets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace OdinsWeaponMemories
{
    internal static class KillTracker
    {
        /// <summary>The game's window for a timed block, in seconds since the guard went up.</summary>
        private const float PerfectBlockWindow = 0.25f;

        /// <summary>The last blow the local player struck on each creature not yet found dead.</summary>
        private static readonly Dictionary<Character, Blow> _struck = new Dictionary<Character, Blow>();
        /// <summary>The shields that turned aside each boss's blows, credited when the boss dies.</summary>
        private static readonly Dictionary<Character, HashSet<ItemDrop.ItemData>> _warded =
            new Dictionary<Character, HashSet<ItemDrop.ItemData>>();

        /// <summary>The weapon of the attack in progress, and whether that attack has hit yet.</summary>
        private static ItemDrop.ItemData _swing;
        private static bool _swingHit;

        /// <summary>Credits the kills and the bosses stood against since the last frame.</summary>
        internal static void Tick()
        {
            foreach (KeyValuePair<Character, Blow> struck in _struck.Where(kv => kv.Key.IsDead()).ToList())
            {
                _struck.Remove(struck.Key);
                Kill(struck.Key, struck.Value);
            }
            foreach (KeyValuePair<Character, HashSet<ItemDrop.ItemData>> boss in _warded.Where(kv => kv.Key.IsDead()).ToList())
            {
                _warded.Remove(boss.Key);
                Player player = Player.m_localPlayer;
                if (player == null) continue;
                foreach (ItemDrop.ItemData shield in boss.Value)
                    Remember(player, shield, t => t.Add("wardboss:" + Tally.CleanKey(boss.Key.m_name)));
            }
        }

        private static void Kill(Character creature, Blow blow)
        {
            string foe = Tally.CleanKey(creature.m_name);
            WeaponMemory memory = Remember(blow.Bearer, blow.Weapon, t =>
            {
                t.Add("kill:" + foe);
                t.Add("biome:" + blow.Biome);
                if (blow.Boss) t.Add("boss:" + foe);
                if (blow.Starred) t.Add("starred");
                if (blow.Night) t.Add("night");
                if (blow.Sneak) t.Add("sneak");
                if (blow.OneShot) t.Add("oneshot");
                if (blow.Clutch) t.Add("clutch");
                if (blow.Metres >= 0) t.Max("longshot", blow.Metres);
            });
            if (memory != null && Plugin.LogKills.Value)
                Plugin.Log.LogInfo($"{Localization.instance.Localize(blow.Weapon.m_shared.m_name)} remembers a kill: " +
                                   $"{Epithets.CreatureName(creature.m_name)} ({memory.All.KillsOf(foe)} in all, {memory.All.Kills} kills).");
        }

        /// <summary>Adds one deed to the item's tallies, and to the namer's when the bearer is the
        /// namer; null when the item does not remember it.</summary>
        private static WeaponMemory Remember(Player bearer, ItemDrop.ItemData item, Action<Tally> deed)
        {
            if (item == null || !Plugin.Enabled.Value || !WeaponMemory.CanRemember(item)) return null;

            // A found weapon has no maker on file: its first bearer is engraved instead.
            WeaponMemory memory = WeaponMemory.Read(item);
            if (string.IsNullOrEmpty(memory?.MakerName))
            {
                WeaponMemory.StampMaker(item, bearer.GetPlayerID(), bearer.GetPlayerName());
                memory = WeaponMemory.Read(item);
            }
            string before = Names.Announced(item, memory);

            // The name passes to a later bearer until the weapon has earned one in its namer's hands.
            string name = bearer.GetPlayerName();
            if (memory.NamerName != name && !Legend.HasEarnedName(item, memory))
            {
                memory.NamerName = name;
                memory.Namer = new Tally();
                memory.NamerLock = null;
            }

            deed(memory.All);
            if (memory.NamerName == name) deed(memory.Namer);
            memory.Save();
            Legend.KeepUp(item, memory);

            string after = Names.Announced(item, memory);
            if (after != null && after != before && Plugin.AnnounceEpithets.Value)
                MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center, "Odin hears of " + after);
            return memory;
        }

        /// <summary>A hit of the local player's current weapon, counted once per attack as a hit.</summary>
        private static void Struck(HitData hit, string deed)
        {
            Player player = Player.m_localPlayer;
            if (player == null || hit.GetAttacker() != player) return;
            ItemDrop.ItemData weapon = player.GetCurrentWeapon();
            bool first = weapon != null && weapon == _swing && !_swingHit;
            if (first) _swingHit = true;
            Remember(player, weapon, t =>
            {
                t.Add(deed);
                if (first) t.Add("attackhit");
            });
        }

        private static bool IsRanged(WeaponKind kind) =>
            kind == WeaponKind.Bows || kind == WeaponKind.Crossbows || kind == WeaponKind.ElementalMagic || kind == WeaponKind.BloodMagic;

        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack))]
        private static class AttackPatch
        {
            private static void Postfix(Humanoid __instance, bool __result)
            {
                Player player = Player.m_localPlayer;
                if (!__result || player == null || __instance != player) return;
                _swing = player.GetCurrentWeapon();
                _swingHit = false;
                Remember(player, _swing, t => t.Add("attack"));
            }
        }

        // A prefix: the bonus must raise the blow before it lands, and the facts are read off the
        // creature as it stood before it.
        [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
        private static class CreatureHitPatch
        {
            private static void Prefix(Character __instance, HitData hit)
            {
                Player player = Player.m_localPlayer;
                if (player == null || __instance == player || hit.GetAttacker() != player || __instance.IsDead()) return;
                ItemDrop.ItemData weapon = player.GetCurrentWeapon();
                if (weapon == null) return;

                float bonus = Epithets.DamageMultiplier(weapon, Tally.CleanKey(__instance.m_name));
                if (bonus != 1f) hit.m_damage.Modify(bonus);

                BaseAI ai = __instance.GetBaseAI();
                _struck[__instance] = new Blow
                {
                    Bearer = player,
                    Weapon = weapon,
                    Biome = player.GetCurrentBiome().ToString(),
                    Boss = __instance.IsBoss(),
                    Starred = __instance.GetLevel() > 1,
                    Night = EnvMan.IsNight(),
                    Sneak = ai != null && !ai.IsAlerted(),
                    OneShot = __instance.GetHealthPercentage() >= 1f,
                    Clutch = player.GetHealth() < player.GetMaxHealth() / 5f,
                    Metres = IsRanged(WeaponKinds.Of(weapon))
                        ? (int)Vector3.Distance(player.transform.position, __instance.transform.position) : -1,
                };
                Struck(hit, "hit");
            }
        }

        [HarmonyPatch(typeof(TreeBase), nameof(TreeBase.Damage))]
        private static class TreePatch
        {
            private static void Postfix(HitData hit) => Struck(hit, "chop");
        }

        [HarmonyPatch(typeof(TreeLog), nameof(TreeLog.Damage))]
        private static class LogPatch
        {
            private static void Postfix(HitData hit) => Struck(hit, "chop");
        }

        [HarmonyPatch(typeof(MineRock), nameof(MineRock.Damage))]
        private static class RockPatch
        {
            private static void Postfix(HitData hit) => Struck(hit, "mine");
        }

        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.BlockAttack))]
        private static class BlockPatch
        {
            private static void Postfix(Humanoid __instance, Character attacker, bool __result, float ___m_blockTimer)
            {
                Player player = Player.m_localPlayer;
                if (!__result || player == null || __instance != player) return;
                ItemDrop.ItemData blocker = player.GetCurrentBlocker();
                bool shield = WeaponKinds.Of(blocker) == WeaponKind.Shields;
                bool parry = ___m_blockTimer < PerfectBlockWindow;
                string foe = attacker != null ? Tally.CleanKey(attacker.m_name) : null;
                Remember(player, blocker, t =>
                {
                    t.Add("block");
                    if (parry) t.Add("parry");
                    if (foe != null) t.Add("blocked:" + foe);
                    if (shield) t.Add("wardbiome:" + player.GetCurrentBiome());
                });

                if (!shield || attacker == null || !attacker.IsBoss()) return;
                HashSet<ItemDrop.ItemData> shields;
                if (!_warded.TryGetValue(attacker, out shields)) _warded[attacker] = shields = new HashSet<ItemDrop.ItemData>();
                shields.Add(blocker);
            }
        }

        [HarmonyPatch(typeof(Player), "OnDeath")]
        private static class DeathPatch
        {
            private static void Prefix(Player __instance)
            {
                if (__instance != Player.m_localPlayer) return;
                foreach (ItemDrop.ItemData item in new[] { __instance.GetCurrentWeapon(), __instance.LeftItem }.Distinct())
                    Remember(__instance, item, t => t.Add("death"));
            }
        }

        /// <summary>The facts of one blow, kept until the creature is found dead.</summary>
        private struct Blow
        {
            public Player Bearer;
            public ItemDrop.ItemData Weapon;
            public string Biome;
            public bool Boss, Starred, Night, Sneak, OneShot, Clutch;
            /// <summary>Whole metres to the creature for ranged weapons, -1 for the others.</summary>
            public int Metres;
        }
    }
}
