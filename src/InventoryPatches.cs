using HarmonyLib;
using UnityEngine;

namespace OdinsWeaponMemories
{
    // The title on the item's tooltip in the inventory grid. The tooltip's heading is replaced
    // when the mod has a name to show for the item.
    [HarmonyPatch(typeof(InventoryGrid), "CreateItemTooltip")]
    internal static class InventoryTitlePatch
    {
        private static void Postfix(ItemDrop.ItemData item, UITooltip tooltip, RectTransform ___m_tooltipAnchor)
        {
            string title = Names.Display(item);
            if (title != null && tooltip != null)
                tooltip.Set(title, tooltip.m_text, ___m_tooltipAnchor, default);
        }
    }

    // The title on the item as it lies in the world, and on the pickup prompt.
    [HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.GetHoverText))]
    internal static class GroundHoverTextPatch
    {
        private static void Postfix(ItemDrop __instance, ref string __result)
        {
            ItemDrop.ItemData item = __instance.m_itemData;
            string title = Names.Display(item);
            if (title == null || string.IsNullOrEmpty(__result)) return;

            // The vanilla first line is the plain name, optionally followed by a bracketed mark:
            // replace the name and keep the mark.
            string plain = Localization.instance.Localize(item.m_shared.m_name);
            // When another mod has already changed the first line, it is left alone.
            if (!__result.StartsWith(plain)) return;

            int after = plain.Length;
            string mark = "";
            // A bracket right after the name is kept, with one space put before it.
            if (after < __result.Length && __result[after] == '[')
            {
                int close = __result.IndexOf(']', after);
                // With no closing bracket, the bracket and what follows stay in the rest of the
                // line.
                if (close > 0)
                {
                    mark = " " + __result.Substring(after, close + 1 - after);
                    after = close + 1;
                }
            }
            // Leading spaces of the rest become one so the spacing does not double, and a stack
            // count after the name stays apart from it.
            string rest = __result.Substring(after);
            __result = title + mark + (rest.StartsWith(" ") ? " " : "") + rest.TrimStart(' ');
        }
    }

    [HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.GetHoverName))]
    internal static class GroundHoverNamePatch
    {
        private static void Postfix(ItemDrop __instance, ref string __result)
        {
            // Null from Display keeps the vanilla hover name.
            __result = Names.Display(__instance.m_itemData) ?? __result;
        }
    }
}
