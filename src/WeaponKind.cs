/*
 * Turns a game ItemData into what the mod needs to know about a weapon. WeaponKinds.Of sorts an
 * item into a WeaponKind by its item type and then its skill type, with WeaponKind.None for
 * anything untracked. WeaponProfile.Of builds on that, adding handedness, the five elemental
 * damage values, a language-independent prefab name and the localized display name. IsEnabled
 * combines a kind with the per-kind switches that Plugin.BindConfig binds.
 */
using BepInEx.Configuration;

namespace OdinsWeaponMemories
{
    // The kinds the mod tells apart, each with its own on/off setting; None is anything it does
    // not track.
    internal enum WeaponKind
    {
        None, Swords, Axes, Clubs, Spears, Polearms, Knives, Shields, Bows, Crossbows, ElementalMagic, BloodMagic, Pickaxes,
        Unarmed, Torches, Other,
    }

    // What the weapon is and what it's made of.
    internal struct WeaponProfile
    {
        public WeaponKind Kind;
        public bool TwoHanded;
        /// <summary>
        /// Copied from item.GetDamage() at the moment the profile is built, so they reflect that
        /// item's current damage values.
        /// </summary>
        public float Fire, Frost, Lightning, Poison, Spirit;

        // Two names for one item. Prefab does not depend on the player's language.
        // PlainName is what gets shown.
        public string Prefab;
        public string PlainName;

        /// <summary>
        /// Calls WeaponKinds.Of for the kind, so an untracked item still yields a profile whose
        /// Kind is None.
        /// </summary>
        internal static WeaponProfile Of(ItemDrop.ItemData item)
        {
            // Holds the item's damage types once, so all five elements are read from the same
            // result.
            HitData.DamageTypes d = item.GetDamage();
            return new WeaponProfile
            {
                Kind = WeaponKinds.Of(item),
                TwoHanded = item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon,
                Fire = d.m_fire, Frost = d.m_frost, Lightning = d.m_lightning, Poison = d.m_poison, Spirit = d.m_spirit,
                Prefab = item.m_dropPrefab != null ? item.m_dropPrefab.name : item.m_shared.m_name,
                PlainName = Localization.instance.Localize(item.m_shared.m_name)
            };
        }
    }

    // What kind of weapon an item is, read off the game's static ItemData rather than kept in
    // a list of our own, so a weapon added by another mod with one of the game's own skill
    // types gets the right answer too.
    internal static class WeaponKinds
    {
        internal static WeaponKind Of(ItemDrop.ItemData item)
        {
            // Null-safe on both the item and its shared data, so callers can pass whatever is
            // equipped, including nothing.
            if (item?.m_shared == null) return WeaponKind.None;

            ItemDrop.ItemData.SharedData shared = item.m_shared;
            // Shields and torches are decided by item type alone, before the stack-size check and
            // the skill lookup below.
            switch (shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Shield: return WeaponKind.Shields;
                case ItemDrop.ItemData.ItemType.Torch: return WeaponKind.Torches;
            }

            // Only these four weapon item types go on to the skill lookup. Any other item type
            // falls through to None.
            switch (shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                {
                    // Stackable items are never tracked.
                    if (shared.m_maxStackSize > 1) return WeaponKind.None;

                    switch (shared.m_skillType)
                    {
                        case Skills.SkillType.Swords: return WeaponKind.Swords;
                        case Skills.SkillType.Axes: return WeaponKind.Axes;
                        case Skills.SkillType.Clubs: return WeaponKind.Clubs;
                        case Skills.SkillType.Polearms: return WeaponKind.Polearms;
                        case Skills.SkillType.Knives: return WeaponKind.Knives;
                        case Skills.SkillType.Spears: return WeaponKind.Spears;
                        case Skills.SkillType.ElementalMagic: return WeaponKind.ElementalMagic;
                        case Skills.SkillType.BloodMagic: return WeaponKind.BloodMagic;

                        case Skills.SkillType.Bows: return WeaponKind.Bows;
                        case Skills.SkillType.Crossbows: return WeaponKind.Crossbows;

                        case Skills.SkillType.Pickaxes: return WeaponKind.Pickaxes;
                        case Skills.SkillType.Unarmed: return WeaponKind.Unarmed;

                        // Any skill not named above.
                        default: return WeaponKind.Other;
                    }
                }
            }

            // Reached for every item type not matched above.
            return WeaponKind.None;
        }

        /// <summary>
        /// Short-circuits on None and on kinds never bound, so it returns false before BindConfig
        /// has filled KindEnabled.
        /// </summary>
        internal static bool IsEnabled(WeaponKind kind)
        {
            ConfigEntry<bool> entry;
            return kind != WeaponKind.None && Plugin.KindEnabled.TryGetValue(kind, out entry) && entry.Value;
        }
    }
}
