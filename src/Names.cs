namespace OdinsWeaponMemories
{
    // What a remembered weapon is called today, in the configured name style. The name is only
    // shown, never written into the item's data.
    internal static class Names
    {
        // The name to show for the item, or null when the mod has nothing to say for it:
        // the mod is off, the item may not remember, or nothing is on file.
        internal static string Display(ItemDrop.ItemData item)
        {
            // Null here lets each caller keep the game's own name.
            if (!Plugin.Enabled.Value || !WeaponMemory.CanRemember(item)) return null;

            WeaponMemory memory = WeaponMemory.Read(item);
            return memory == null ? null : Announced(item, memory);
        }

        // The legend's name, or the plain name followed by the weapon's highest title.
        internal static string Announced(ItemDrop.ItemData item, WeaponMemory memory)
        {
            switch (Plugin.NameStyle.Value)
            {
                case NameStyle.Legend:
                    return Legend.For(item, memory);
                default:
                    string title = Epithets.Headline(memory.All);
                    // The default style names a weapon only once it has earned a title; with none
                    // it keeps the plain name.
                    return title == null ? null : Localization.instance.Localize(item.m_shared.m_name) + ", " + title;
            }
        }
    }
}
