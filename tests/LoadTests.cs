/*
 * Checks the plug-in's start-up and config handling through World. One test loads with no config
 * file and checks the written defaults, the load message and the Harmony patch on
 * Character.Damage, then disposes the world to see the patch removed. The other loads prepared
 * config text and checks that the values come back parsed and held to their bounds.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

namespace OdinsWeaponMemories.Tests
{
    public class LoadTests
    {
        /// <summary>
        /// GetPatchInfo gives null for a method with no patches, so the null-conditional and the ==
        /// true comparison turn that case into false.
        /// </summary>
        private static bool Patched() =>
            Harmony.GetPatchInfo(AccessTools.Method(typeof(Character), nameof(Character.Damage)))?.Owners.Contains(Plugin.Guid) == true;

        [Fact]
        public void Awake_writes_every_setting_with_its_default_patches_and_logs_and_destroy_unpatches()
        {
            var world = new World();
            string file = File.ReadAllText(world.ConfigFile);
            Assert.Contains("[General]", file);
            Assert.Contains("Enabled = True", file);
            Assert.Contains("# Acceptable value range: From 1 to 8\nTopFoes = 3", file);
            Assert.Contains("NameStyle = Legend", file);
            Assert.Contains("DamageBonusPerTier = 2", file);
            Assert.Contains("[Weapons]", file);
            Assert.Contains("Pickaxes = False", file);
            Assert.Contains("Odin's Weapon Memories 0.1.5 loaded.", world.Output);
            Assert.True(Patched());

            world.Dispose();
            Assert.False(Patched());
        }

        [Fact]
        public void Values_in_the_file_are_read_back_and_held_to_their_ranges()
        {
            // TopFoes 50 is clamped to 8 and written back to the file, DamageBonusPerTier 9.5 is
            // clamped to 5, an unreadable MilestoneStep leaves 50, and lowercase booleans parse.
            using (var world = new World("[General]\nEnabled = false\nTopFoes = 50\n[Naming]\nNameStyle = Epithet\n" +
                                         "MilestoneStep = lots\n[Bonus]\nDamageBonusPerTier = 9.5\n[Weapons]\nPickaxes = true\n"))
            {
                Assert.False(Plugin.Enabled.Value);
                Assert.Equal(8, Plugin.TopFoes.Value);
                Assert.Equal(NameStyle.Epithet, Plugin.NameStyle.Value);
                Assert.Equal(50, Plugin.MilestoneStep.Value);
                Assert.Equal(5f, Plugin.DamageBonusPerTier.Value);
                Assert.True(WeaponKinds.IsEnabled(WeaponKind.Pickaxes));
                Assert.Contains("TopFoes = 8", File.ReadAllText(world.ConfigFile));
            }
        }
    }
}
