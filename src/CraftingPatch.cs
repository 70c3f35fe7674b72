using System.Collections.Generic;
using System.Linq;
using HarmonyLib;

namespace OdinsWeaponMemories
{
    // Carry the weapon's memories across the bench's work on it.
    //
    // Valheim never reuses an ItemData in place: upgrading destroys the old value and mints a new
    // one (DoCrafting). So when the bench upgrades an item, the memories are copied from the old
    // item onto the one that takes its inventory square, and its maker is engraved again.
    //
    // A plain craft engraves its maker on every new weapon that may remember.
    [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
    internal static class CraftingPatch
    {
        private static void Prefix(Player player, ItemDrop.ItemData ___m_craftUpgradeItem, out State __state)
        {
            __state = default;
            if (player == null) return;

            // A snapshot by reference: the Postfix treats any item not in this set as freshly
            // made.
            __state.ItemsBefore = new HashSet<ItemDrop.ItemData>(player.GetInventory().GetAllItems());

            ItemDrop.ItemData old = ___m_craftUpgradeItem;
            // With no upgrade target this is a plain craft, so only the item snapshot is kept.
            if (old == null) return;   // a plain craft: the catch-all engraves on the way out

            __state.OldItem = old;
            // Only our keys are copied; other mods' custom data is left for them.
            __state.Memories = old.m_customData?.Where(kv => WeaponMemory.IsOurKey(kv.Key))
                                   .ToDictionary(kv => kv.Key, kv => kv.Value)
                               ?? new Dictionary<string, string>();

            WeaponMemory memory = WeaponMemory.Read(old);
            bool on_file = memory != null && !string.IsNullOrEmpty(memory.MakerName);
            // A maker already on file wins over the vanilla crafter fields, so a weapon upgraded
            // by someone else keeps its first maker.
            __state.MakerId = on_file ? memory.MakerId : old.m_crafterID;
            __state.MakerName = on_file ? memory.MakerName : old.m_crafterName;
        }

        private static void Postfix(Player player, State __state)
        {
            if (player == null || __state.ItemsBefore == null) return;
            Inventory inv = player.GetInventory();

            if (__state.OldItem != null)
            {
                // Upgraded in place: the old instance is gone, and its replacement sits where it sat.
                if (inv.ContainsItem(__state.OldItem)) return;   // nothing was destroyed

                // The new item is found at the old one's grid square, since the upgrade puts it
                // there.
                ItemDrop.ItemData created = inv.GetItemAt(__state.OldItem.m_gridPos.x, __state.OldItem.m_gridPos.y);
                if (created == null || created == __state.OldItem) return;
                // A different item name at that square means something else landed there; nothing
                // is copied.
                if (created.m_shared.m_name != __state.OldItem.m_shared.m_name) return;   // not the same weapon
                if (WeaponMemory.Has(created)) return;   // it already carries a story of its own
                // With no memories to carry, only weapons that may remember are engraved.
                if (__state.Memories.Count == 0 && !WeaponMemory.CanRemember(created)) return;

                if (created.m_customData == null) created.m_customData = new Dictionary<string, string>();
                foreach (var memory in __state.Memories)
                    created.m_customData[memory.Key] = memory.Value;

                WeaponMemory.StampMaker(created, __state.MakerId, __state.MakerName);

                if (Plugin.LogKills.Value)
                    Plugin.Log.LogInfo($"Carried memories of {__state.OldItem.m_shared.m_name} across the " +
                                       $"upgrade to quality {created.m_quality}; engraved by " +
                                       $"{__state.MakerName}.");
                return;
            }

            // A plain craft: any new weapon that may remember takes its maker's name.
            foreach (ItemDrop.ItemData item in inv.GetAllItems())
            {
                if (__state.ItemsBefore.Contains(item) || !WeaponMemory.CanRemember(item)) continue;
                // Items without a vanilla crafter name, such as ones picked up, get no engraving.
                if (string.IsNullOrEmpty(item.m_crafterName)) continue;

                WeaponMemory.StampMaker(item, item.m_crafterID, item.m_crafterName);
                if (Plugin.LogKills.Value)
                    Plugin.Log.LogInfo($"Engraved {item.m_crafterName} on a new {item.m_shared.m_name}.");
            }
        }

        /// <summary>
        /// Carried from Prefix to Postfix by Harmony's __state; default means nothing to do.
        /// </summary>
        internal struct State
        {
            public ItemDrop.ItemData OldItem;
            public Dictionary<string, string> Memories;
            public long MakerId;
            public string MakerName;
            public HashSet<ItemDrop.ItemData> ItemsBefore;
        }
    }
}
