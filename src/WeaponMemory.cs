/*
 * The memories a weapon or shield keeps, stored in its ItemData.m_customData under the mod's own
 * keys so they travel with the item through saves, trades and chests. Read gives null for an item
 * with none of those keys. The maker, the namer and the two tallies are written back by Save; the
 * two name locks and the land are written the moment they are set, because Legend sets them while
 * it reads a name and a held name must stay held.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OdinsWeaponMemories
{
    internal sealed class WeaponMemory
    {
        private const string MakerIdKey = "owm_maker_id";
        private const string MakerNameKey = "owm_maker";
        private const string NamerNameKey = "owm_namer";
        private const string AllKey = "owm_all";
        private const string NamerKey = "owm_namer_tally";
        private const string AllLockKey = "owm_all_lock";
        private const string NamerLockKey = "owm_namer_lock";
        private const string LandKey = "owm_land";

        private static readonly string[] Keys =
            { MakerIdKey, MakerNameKey, NamerNameKey, AllKey, NamerKey, AllLockKey, NamerLockKey, LandKey };

        private readonly ItemDrop.ItemData _item;
        private NameLock _allLock, _namerLock;
        private string _land;

        internal long MakerId;
        /// <summary>The crafter, or the first bearer of a weapon found with no maker on file.</summary>
        internal string MakerName;
        /// <summary>The bearer whose deeds the Namer tally counts.</summary>
        internal string NamerName;
        /// <summary>Every bearer's deeds.</summary>
        internal Tally All = new Tally();
        internal Tally Namer = new Tally();

        private WeaponMemory(ItemDrop.ItemData item)
        {
            _item = item;
        }

        internal NameLock AllLock
        {
            get { return _allLock; }
            set { _allLock = value; Put(AllLockKey, value?.Serialize()); }
        }

        internal NameLock NamerLock
        {
            get { return _namerLock; }
            set { _namerLock = value; Put(NamerLockKey, value?.Serialize()); }
        }

        /// <summary>"crafted:&lt;Biome&gt;" where it was made, or "kept:&lt;Biome&gt;" as Legend
        /// backfilled it for an older weapon; the biome may be missing.</summary>
        internal string Land
        {
            get { return _land; }
            set { _land = value; Put(LandKey, value); }
        }

        /// <summary>The biome part of Land, null when there is none.</summary>
        internal string LandBiome
        {
            get
            {
                string biome = _land?.Substring(_land.IndexOf(':') + 1);
                return string.IsNullOrEmpty(biome) ? null : biome;
            }
        }

        internal static bool IsOurKey(string key) => Array.IndexOf(Keys, key) >= 0;

        internal static bool Has(ItemDrop.ItemData item) => item?.m_customData != null && item.m_customData.Keys.Any(IsOurKey);

        /// <summary>The per-kind switch of the [Weapons] settings.</summary>
        internal static bool CanRemember(ItemDrop.ItemData item) => WeaponKinds.IsEnabled(WeaponKinds.Of(item));

        internal static WeaponMemory Read(ItemDrop.ItemData item)
        {
            if (!Has(item)) return null;
            Dictionary<string, string> data = item.m_customData;
            long id;
            long.TryParse(Get(data, MakerIdKey), out id);
            return new WeaponMemory(item)
            {
                MakerId = id,
                MakerName = Get(data, MakerNameKey),
                NamerName = Get(data, NamerNameKey),
                // Tally and NameLock skip what they cannot read, so a broken value never throws.
                All = Tally.Parse(Get(data, AllKey)),
                Namer = Tally.Parse(Get(data, NamerKey)),
                _allLock = NameLock.Parse(Get(data, AllLockKey)),
                _namerLock = NameLock.Parse(Get(data, NamerLockKey)),
                _land = Get(data, LandKey),
            };
        }

        /// <summary>Engraves the maker; an item with no land yet is taken as made where the local
        /// player stands.</summary>
        internal static void StampMaker(ItemDrop.ItemData item, long id, string name)
        {
            WeaponMemory memory = Read(item) ?? new WeaponMemory(item);
            memory.MakerId = id;
            memory.MakerName = name;
            if (memory.Land == null) memory.Land = "crafted:" + Player.m_localPlayer?.GetCurrentBiome();
            memory.Save();
        }

        /// <summary>Writes the maker, the namer and both tallies back onto the item.</summary>
        internal void Save()
        {
            Put(MakerIdKey, MakerId.ToString());
            Put(MakerNameKey, MakerName);
            Put(NamerNameKey, NamerName);
            Put(AllKey, All.Serialize());
            Put(NamerKey, Namer.Serialize());
        }

        private static string Get(Dictionary<string, string> data, string key)
        {
            string value;
            return data.TryGetValue(key, out value) ? value : null;
        }

        // A null value removes the key, so nothing empty is left on file.
        private void Put(string key, string value)
        {
            if (_item.m_customData == null) _item.m_customData = new Dictionary<string, string>();
            if (value == null) _item.m_customData.Remove(key);
            else _item.m_customData[key] = value;
        }
    }
}
