/*
 * Drives a World through text steps and checks what the mod records on the sword, bow or shield,
 * read through Right and Left: deed tallies, earned names, announcements and log lines, the damage
 * bonus, and who made and named a weapon. Plugin settings change between steps, so step order
 * within each test matters.
 */
using Xunit;

namespace OdinsWeaponMemories.Tests
{
    public class KillTrackerTests
    {
        [Fact]
        public void Deeds_are_remembered_on_the_weapon_and_earn_it_a_name()
        {
            using (var world = new World())
            {
                // The miss and the kill each start an attack, so attack is 2 while attackhit is 1;
                // chop and log both count as chop.
                world.Do("craft sword", "attack greydwarf miss", "kill greydwarf", "chop", "log", "mine");
                Tally t = world.All(world.Right);
                Assert.Equal((2, 1, 1, 1, 2, 1), (t["attack"], t["attackhit"], t["hit"], t.KillsOf("$enemy_greydwarf"), t["chop"], t["mine"]));
                Assert.Equal(1, t["biome:Meadows"]);
                Assert.Null(Names.Display(world.Right));

                // One greydwarf kill earns no name, but these four more are enough for Blooded at
                // its default count.
                world.Do("kill deer", "kill boar", "kill neck", "kill troll");
                Assert.StartsWith("Blooded ", Names.Display(world.Right));
            }
        }

        [Fact]
        public void A_new_name_is_announced_and_each_kill_logged()
        {
            using (var world = new World())
            {
                Plugin.LogKills.Value = true;
                Plugin.BloodedKills.Value = 2;
                // With BloodedKills at 2, the first kill is only logged; the second raises the
                // name and announces it on the centre line.
                string shown = world.Do("craft sword", "kill deer");
                Assert.Contains("[Info   :Odin's Weapon Memories] Iron Sword remembers a kill: Deer (1 in all, 1 kills).", shown);
                Assert.DoesNotContain("[Center]", shown);
                Assert.Contains("[Center] Odin hears of Blooded Verdant ", world.Do("kill boar"));

                Plugin.LogKills.Value = false;
                Plugin.AnnounceEpithets.Value = false;
                Plugin.SeasonedKills.Value = 3;
                // With logging and announcing off, only the game's death line shows, yet this
                // third kill still earns Seasoned at 3.
                Assert.Equal("The Neck dies.\n", world.Do("kill neck"));
                Assert.StartsWith("Seasoned ", Names.Display(world.Right));
            }
        }

        [Fact]
        public void With_the_bonus_on_hits_on_an_earned_foe_are_harder()
        {
            using (var world = new World())
            {
                Plugin.Tier1Kills.Value = 1;
                // The troll kill meets Tier1Kills of 1; the blow takes 55 of 600, 111 with the
                // bonus, and Eikthyr, never killed, still loses only 55 of 500.
                Assert.Contains("(545/600)", world.Do("craft sword", "kill troll", "attack troll"));
                Plugin.DamageBonus.Value = true;
                Assert.Contains("(489/600)", world.Do("attack troll"));
                Assert.Contains("(445/500)", world.Do("attack eikthyr"));
            }
        }

        [Fact]
        public void A_kill_keeps_the_facts_of_its_last_blow()
        {
            using (var world = new World())
            {
                // Time and health stay as set until changed, so only the neck kill counts as
                // clutch and only the boar as night.
                world.Do("craft sword", "kill deer unaware", "kill troll stars 1", "time 23", "kill boar", "time 12", "health 10", "kill neck",
                         "health 100", "kill eikthyr");
                Tally t = world.All(world.Right);
                Assert.Equal((1, 3, 1, 1, 1), (t["sneak"], t["oneshot"], t["starred"], t["night"], t["clutch"]));
                Assert.Equal(1, t["boss:$enemy_eikthyr"]);
                Assert.Equal(0, t["longshot"]);

                world.Do("kill greydwarf at 40");
                Assert.Equal(0, world.All(world.Right)["longshot"]);
                // The sword never gets longshot, even at 40; the bow keeps its longest kill, so 41
                // then 12 leaves 41.
                world.Do("craft bow", "kill deer at 41", "kill boar at 12");
                Assert.Equal(41, world.All(world.Left)["longshot"]);
            }
        }

        [Fact]
        public void Blocks_and_parries_count_on_weapons_and_shields()
        {
            using (var world = new World())
            {
                world.Do("craft sword", "block troll", "block troll timed");
                Tally t = world.All(world.Right);
                Assert.Equal((2, 1, 2, 0), (t["block"], t["parry"], t["blocked:$enemy_troll"], t.Sum("wardbiome:")));

                // GetCurrentBlocker returns the left-hand shield first, so this block and the
                // boss's ward count land on the shield, not the sword.
                world.Do("craft shield", "biome Plains", "block eikthyr", "kill eikthyr");
                Tally shield = world.All(world.Left);
                Assert.Equal((1, 0, 1, 1), (shield["block"], shield["parry"], shield["wardbiome:Plains"], shield["wardboss:$enemy_eikthyr"]));
                Assert.Equal(0, world.All(world.Right)["wardboss:$enemy_eikthyr"]);
            }
        }

        [Fact]
        public void A_found_weapon_is_engraved_by_its_first_bearer_and_named_by_the_first_to_earn_a_name()
        {
            using (var world = new World())
            {
                Plugin.BloodedKills.Value = 2;
                world.Do("give sword", "kill deer");
                WeaponMemory memory = WeaponMemory.Read(world.Right);
                Assert.Equal(("Astrid", "Astrid", 1), (memory.MakerName, memory.NamerName, memory.Namer.Kills));

                // The namer moves to Bjorn once his own two kills reach BloodedKills; Cara's later
                // kill adds only to the total across bearers.
                world.Do("player Bjorn", "kill deer", "kill boar");
                memory = WeaponMemory.Read(world.Right);
                Assert.Equal(("Astrid", "Bjorn", 2, 3), (memory.MakerName, memory.NamerName, memory.Namer.Kills, memory.All.Kills));

                world.Do("player Cara", "kill neck");
                memory = WeaponMemory.Read(world.Right);
                Assert.Equal(("Bjorn", 2, 4), (memory.NamerName, memory.Namer.Kills, memory.All.Kills));
            }
        }

        [Fact]
        public void Nothing_counts_with_the_mod_or_the_kind_off_and_what_is_on_file_stays()
        {
            using (var world = new World())
            {
                world.Do("craft sword", "kill deer");
                // While the mod or the sword kind is off, kills, blocks, deaths and chops leave
                // the tally as it was.
                Plugin.Enabled.Value = false;
                world.Do("kill boar", "block troll", "die");
                Plugin.Enabled.Value = true;
                Plugin.KindEnabled[WeaponKind.Swords].Value = false;
                world.Do("kill neck", "chop");
                Plugin.KindEnabled[WeaponKind.Swords].Value = true;
                Tally t = world.All(world.Right);
                Assert.Equal((1, 1, 0, 0, 0), (t.Kills, t["attack"], t["block"], t["death"], t["chop"]));

                world.Do("craft pickaxe", "mine");
                Assert.Null(WeaponMemory.Read(world.Right));
                // A pickaxe gets no memory; with the sword and shield both held, one death counts
                // on each.
                world.Do("hold sword", "craft shield", "die");
                Assert.Equal((1, 1), (world.All(world.Right)["death"], world.All(world.Left)["death"]));
            }
        }
    }
}
