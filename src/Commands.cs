/*
 * Registers a `weaponmemory` console command each time the terminal is initialised, by running
 * after `Terminal.InitTerminal`. When the command runs, `Report` builds a list of lines, and each
 * line goes to the console, when there is one, and to the plugin log. `Report` always starts with
 * the version and settings. It then finds the held weapon or shield and lists its kind, its
 * crafter and the mod's stored keys. It ends with the shown name and any other mods patching the
 * same tooltip and hover methods.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace OdinsWeaponMemories
{
    // Type `weaponmemory` in the console while holding a weapon to get back the version, whether
    // the mod is on, and everything it knows about the weapon in your hands: what it has on file,
    // the name shown for it, and whether other mods have patched the same tooltips. Every line is
    // also written to the log.
    [HarmonyPatch(typeof(Terminal), nameof(Terminal.InitTerminal))]
    internal static class Commands
    {
        /// <summary>
        /// The new command object is not kept: creating it is what the command relies on to be
        /// registered.
        /// </summary>
        private static void Postfix()
        {
            new Terminal.ConsoleCommand(
                "weaponmemory",
                "Odin's Weapon Memories: show what the mod sees on the weapon in your hands.",
                args =>
                {
                    foreach (string line in Report())
                    {
                        // Context can be null, and then the line only reaches the log.
                        args.Context?.AddString(line);
                        Plugin.Log.LogInfo(line);
                    }
                },
                isCheat: false);
        }

        private static string[] Report()
        {
            var lines = new List<string>();
            lines.Add($"{Plugin.Name} {Plugin.Version}, enabled: {Plugin.Enabled.Value}, style: {Plugin.NameStyle.Value}");

            Player player = Player.m_localPlayer;
            // The header line stays in every early result, so the version and settings show even
            // without a player.
            if (player == null) return lines.Concat(new[] { "No player loaded." }).ToArray();

            ItemDrop.ItemData item = player.GetCurrentWeapon();
            // If the current weapon is missing or is not an inventory item, the left-hand item,
            // such as a shield, is tried instead.
            if (item == null || !player.GetInventory().ContainsItem(item)) item = player.LeftItem;
            if (item == null || !player.GetInventory().ContainsItem(item))
                return lines.Concat(new[] { "Hold a weapon or shield first." }).ToArray();

            WeaponKind kind = WeaponKinds.Of(item);
            lines.Add($"Item: {Localization.instance.Localize(item.m_shared.m_name)} (quality {item.m_quality}), kind {kind}, " +
                      $"switched {(WeaponKinds.IsEnabled(kind) ? "on" : "OFF")} in [Weapons]");

            lines.Add("Vanilla crafter: " + (string.IsNullOrEmpty(item.m_crafterName) ? "(none)" : item.m_crafterName));

            // What is actually stored on the item.
            var ours = item.m_customData?.Where(kv => WeaponMemory.IsOurKey(kv.Key)).ToList();
            if (ours == null || ours.Count == 0)
                lines.Add("No memories stored on this item.");
            else
            {
                // Values over 200 characters are cut, so a 250-character value prints as its first
                // 200 characters plus "...".
                foreach (var kv in ours)
                    lines.Add($"  {kv.Key} = {(kv.Value.Length > 200 ? kv.Value.Substring(0, 200) + "..." : kv.Value)}");
                WeaponMemory memory = WeaponMemory.Read(item);
                lines.Add($"Maker: {memory.MakerName}, namer: {memory.NamerName}, " +
                          $"kills: {memory.All.Kills} (namer's {memory.Namer.Kills})");
            }

            string display = Names.Display(item);
            // Display gives null when the mod is off, the item cannot remember, or no name
            // applies.
            lines.Add("Shown as: " + (display ?? "(its plain name)"));

            // Did anyone else patch the same methods?
            foreach (MethodBase original in new MethodBase[]
            {
                AccessTools.Method(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip),
                    new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) }),
                AccessTools.Method(typeof(InventoryGrid), "CreateItemTooltip"),
                AccessTools.Method(typeof(ItemDrop), nameof(ItemDrop.GetHoverText)),
            })
            {
                Patches info = Harmony.GetPatchInfo(original);
                // Info is null for a method nobody patched, and the mod's own Guid is dropped so
                // only other owners remain.
                List<string> others = info?.Owners.Where(o => o != Plugin.Guid).ToList();
                if (others != null && others.Count > 0)
                    lines.Add($"Also patched by other mods: {original.DeclaringType.Name}.{original.Name} <- " +
                              string.Join(", ", others));
            }

            return lines.ToArray();
        }
    }
}
