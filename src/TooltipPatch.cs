using HarmonyLib;

namespace OdinsWeaponMemories
{
    // The weapon's memories at the foot of its tooltip, everywhere but the crafting list.
    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip),
        new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
    internal static class TooltipPatch
    {
        private static void Postfix(ItemDrop.ItemData item, bool crafting, ref string __result)
        {
            // The crafting list shows the recipe, not this instance, so no memories are added
            // there.
            if (crafting || item == null) return;

            string section = Epithets.TooltipSection(item);
            if (section != null) __result = __result + section;
        }
    }
}
