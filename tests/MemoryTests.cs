/*
 * Plays short scripted sessions through World and checks the names and tooltips the mod builds
 * from a weapon's kill record. Each test starts a fresh World and adjusts settings either through
 * the Plugin entries directly or through config text. It then runs commands such as crafting,
 * killing, switching player or biome, and inspects the printed tooltip and ground lines or the
 * result of Names.Display. Some tests build items by hand and read or write the stored custom data
 * strings directly.
 */
using System.Collections.Generic;
using Xunit;

namespace OdinsWeaponMemories.Tests
{
    public class MemoryTests
    {
        [Fact]
        public void A_legend_name_shows_in_the_tooltip_title_and_on_the_ground()
        {
            using (var world = new World())
            {
                // Five kills reach the Blooded tier with default settings, and Verdant is the land
                // word the last test gets from Meadows kills. The assertions below check that the
                // earned name reaches the tooltip header, the hover text and the item name.
                world.Do("craft sword", "kill deer", "kill boar", "kill neck", "kill greydwarf", "kill deer");
                string name = Names.Display(world.Right);
                Assert.StartsWith("Blooded Verdant ", name);

                string shown = world.Do("tooltip", "ground");
                Assert.Contains($"== {name} ==", shown);
                Assert.Contains($"Hover: {name}\n[E] Pick up", shown);
                Assert.Contains($"Name: {name}", shown);
                // The quality mark after the plain name stays after the earned one.
                Assert.Contains($"Hover: {name} [2]\n", world.Do("upgrade", "ground"));
            }
        }

        [Fact]
        public void A_legend_name_takes_the_element_and_a_suffix()
        {
            using (var world = new World())
            {
                // Lowering the first tier to two kills lets two greydwarf kills earn a name. The
                // fire staff's element gives Ember, the most-killed foe gives the suffix, and the
                // noun may come out as Staff or Rod.
                Plugin.Tier1Kills.Value = 2;
                world.Do("craft firestaff", "kill greydwarf", "kill greydwarf");
                Assert.Matches("^Ember (Staff|Rod) of Greydwarf-Felling$", Names.Display(world.Right));
            }
        }

        [Fact]
        public void The_epithet_style_adds_the_highest_title_and_the_next_goal()
        {
            // The config text sets the epithet style and the first epithet tier before the plug-in
            // loads.
            using (var world = new World("[Naming]\nNameStyle = Epithet\n[Epithets]\nTier1Kills = 2\n"))
            {
                world.Do("craft sword", "kill greydwarf", "kill greydwarf");
                Assert.Equal("Iron Sword, Greydwarf-Feller", Names.Display(world.Right));
                string tooltip = world.Do("tooltip");
                Assert.Contains("Greydwarf: <color=orange>2</color> <color=#D9A441>Greydwarf-Feller</color>", tooltip);
                // Two kills with the next title 48 away put that title at 50 kills. The epithet
                // keeps the plain name in front, and no Forged as line appears.
                Assert.Contains("\nNext: Bane of the Greydwarf in 48 kills", tooltip);
                Assert.DoesNotContain("Forged as", tooltip);
            }
        }

        [Fact]
        public void Nothing_is_shown_with_nothing_on_file_the_mod_off_or_the_kind_off()
        {
            using (var world = new World())
            {
                Plugin.BloodedKills.Value = 1;
                // A given sword has no maker and no kills, so the tooltip is the game's plain one
                // and Display returns null, which leaves the plain name in place.
                Assert.Contains("== Iron Sword ==\nThe Iron Sword, as the smiths make it.\nQuality: 1\n", world.Do("give sword", "tooltip"));
                Assert.Null(Names.Display(world.Right));

                world.Do("kill deer");
                Assert.NotNull(Names.Display(world.Right));
                // With a name earned, switching the mod off and then the sword kind off each bring
                // the plain name back on the ground item. Enabled is restored in between so that
                // only the kind switch is tested.
                Plugin.Enabled.Value = false;
                Assert.Contains("Hover: Iron Sword\n", world.Do("ground"));
                Plugin.Enabled.Value = true;
                Plugin.KindEnabled[WeaponKind.Swords].Value = false;
                Assert.Contains("Name: Iron Sword\n", world.Do("ground"));
            }
        }

        [Fact]
        public void The_tooltip_lists_the_deeds_the_maker_the_namer_and_what_followed()
        {
            using (var world = new World())
            {
                Assert.EndsWith("Crafted by: Astrid\n\n<i>Scratched runes spell out \"Astrid\"</i>\n", world.Do("craft sword", "tooltip"));

                // Bjorn makes five kills, one unaware and one after a miss, then Cara makes one,
                // for six. TopFoes defaults to three, so three foes are listed and the rest are
                // counted as other kinds. The miss pulls the hit share to 94%, and five of the six
                // kills were single blows.
                world.Do("player Bjorn", "attack troll miss", "kill troll", "kill deer unaware", "kill boar", "kill neck", "kill greydwarf",
                         "player Cara", "kill deer");
                string tooltip = world.Do("tooltip");
                Assert.Contains("<color=#D9A441>Weapon memories</color>\nForged as: <color=orange>Iron Sword</color>", tooltip);
                Assert.Contains("Kills: <color=orange>6</color>   Struck true: <color=orange>94%</color>", tooltip);
                Assert.Contains("\n  Deer: <color=orange>2</color>\n  Boar: <color=orange>1</color>\n  Greydwarf: <color=orange>1</color>\n  and 2 other kinds", tooltip);
                Assert.Contains("\nDeeds: 1 unseen kill, 5 single-blow kills", tooltip);
                // The fifth kill, Bjorn's last, earned the Blooded name, so Bjorn is recorded as
                // namer and Cara's kill counts as the first since the weapon left him.
                Assert.Contains("<i>Scratched runes spell out \"Astrid\"</i>\nNamed in the hands of <color=orange>Bjorn</color>", tooltip);
                Assert.Contains("\nKills since it left Bjorn's hands: <color=orange>1</color>", tooltip);

                // Everyone's deeds shape the name now; it was called what Bjorn's earned.
                Plugin.LaterBearers.Value = LaterBearers.EvolveWithNewBearer;
                // The six kills so far plus the boar below make seven, meeting this Seasoned
                // threshold.
                Plugin.SeasonedKills.Value = 7;
                tooltip = world.Do("kill boar", "tooltip");
                Assert.Contains("== Seasoned Verdant ", tooltip);
                Assert.Contains("\nOnce called <color=orange>Blooded Verdant ", tooltip);
            }
        }

        [Fact]
        public void A_crafted_weapon_is_engraved_where_it_was_made_and_an_upgrade_keeps_its_memories()
        {
            using (var world = new World())
            {
                world.Do("biome Swamp", "craft sword", "kill deer");
                ItemDrop.ItemData crafted = world.Right;
                crafted.m_customData["othermod"] = "theirs";
                WeaponMemory memory = WeaponMemory.Read(crafted);
                // The land is stored with a crafted: prefix and the biome is kept separately;
                // Astrid is the starting player, with maker id 1001.
                Assert.Equal(("Astrid", 1001L, "crafted:Swamp", "Swamp"), (memory.MakerName, memory.MakerId, memory.Land, memory.LandBiome));

                // Upgrading makes a new item whose quality rises and whose crafter name becomes
                // Bjorn's. Maker, namer and tally still read back unchanged, while the other mod's
                // key set on the crafted item does not reach the upgraded one.
                world.Do("player Bjorn", "upgrade");
                ItemDrop.ItemData upgraded = world.Right;
                Assert.NotSame(crafted, upgraded);
                Assert.Equal((2, "Bjorn"), (upgraded.m_quality, upgraded.m_crafterName));
                memory = WeaponMemory.Read(upgraded);
                Assert.Equal(("Astrid", "Astrid", 1), (memory.MakerName, memory.NamerName, memory.All.Kills));
                Assert.False(upgraded.m_customData.ContainsKey("othermod"));
            }
        }

        [Fact]
        public void The_console_command_reports_the_weapon_in_hand_none_or_no_player()
        {
            using (var world = new World())
            {
                // The command needs a loaded player and a weapon or shield in hand, and each
                // failure prints its own line.
                Assert.Contains("[console] Hold a weapon or shield first.\n", world.Do("console weaponmemory"));
                string report = world.Do("craft sword", "kill deer", "console weaponmemory");
                Assert.Contains("[console] Odin's Weapon Memories 0.1.5, enabled: True, style: Legend\n", report);
                Assert.Contains("[console] Item: Iron Sword (quality 1), kind Swords, switched on in [Weapons]\n", report);
                Assert.Contains("[console]   owm_maker = Astrid\n", report);
                Assert.Contains("[console] Maker: Astrid, namer: Astrid, kills: 1 (namer's 1)\n", report);
                // One kill is below the first tier, so the report logs that the item keeps its
                // plain name.
                Assert.Contains("[Info   :Odin's Weapon Memories] Shown as: (its plain name)\n", report);

                Player.m_localPlayer = null;
                Assert.Contains("[console] No player loaded.\n", world.Do("console weaponmemory"));
            }
        }

        [Fact]
        public void What_is_stored_reads_back_and_a_held_name_and_kept_land_stay_on_the_item()
        {
            using (var world = new World())
            {
                Plugin.BloodedKills.Value = 1;
                Plugin.LaterBearers.Value = LaterBearers.EvolveWithNewBearer;
                // A memory from before lands were recorded: a tally alone.
                var item = new ItemDrop.ItemData { m_shared = { m_name = "$item_sword_iron", m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon, m_skillType = Skills.SkillType.Swords } };
                item.m_customData["owm_all"] = "v2|kill:$enemy_deer=1";
                string name = Names.Display(item);
                Assert.StartsWith("Blooded ", name);

                WeaponMemory memory = WeaponMemory.Read(item);
                Assert.Equal("kept:", memory.Land);
                Assert.Null(memory.LandBiome);
                // After Display, the memory carries a lock holding the earned prefix Blooded.
                Assert.Equal("Blooded", memory.AllLock.Prefix);
                Assert.Equal(1, memory.All.KillsOf("$enemy_deer"));

                // Later kills in a land do not move the land kept, nor the name held between milestones.
                Plugin.LandMinKills.Value = 1;
                // A Meadows tally above LandMinKills would give a land word under fresh rules, yet
                // the kept land and the held name stand.
                item.m_customData["owm_all"] = "v2|kill:$enemy_deer=2|biome:Meadows=2";
                Assert.Equal(name, Names.Display(item));
                Assert.Equal("kept:", WeaponMemory.Read(item).Land);
            }
        }

        [Fact]
        public void Foreign_and_broken_values_are_not_ours_and_never_throw()
        {
            var item = new ItemDrop.ItemData();
            // A value shaped like ours under another key is ignored: the key fails IsOurKey, so
            // Has is false and Read returns null.
            item.m_customData["othermod"] = "v2|kill:x=1";
            Assert.False(WeaponMemory.IsOurKey("othermod"));
            Assert.False(WeaponMemory.Has(item));
            Assert.Null(WeaponMemory.Read(item));

            // Broken parts are handled one by one. The non-numeric troll count and the field
            // without a colon are dropped while the deer count of 3 is kept, an unreadable lock
            // reads as null, and a non-numeric maker id reads as 0.
            item.m_customData = new Dictionary<string, string>
            {
                ["owm_all"] = "v2|kill:$enemy_troll=abc|junk|kill:$enemy_deer=3", ["owm_all_lock"] = "garbage", ["owm_maker_id"] = "x",
            };
            WeaponMemory memory = WeaponMemory.Read(item);
            Assert.Equal(3, memory.All.Kills);
            Assert.Null(memory.AllLock);
            Assert.Equal(0, memory.MakerId);
            Assert.True(memory.Namer.IsEmpty);
        }

        [Fact]
        public void Sticky_holds_an_earned_word_that_Live_rebuilds_away()
        {
            using (var world = new World())
            {
                // With a one-kill minimum and a 50% bar, one unaware deer kill makes the unseen
                // share 100% and earns Silent. Two troll kills drop that share to one in three.
                // The default keeps the earned word, while Live recomputes and finds no name at
                // all.
                Plugin.TraitMinKills.Value = 1;
                Plugin.SilentShare.Value = 50;
                Plugin.MercilessShare.Value = 100;
                world.Do("craft sword", "kill deer unaware");
                Assert.StartsWith("Silent ", Names.Display(world.Right));

                world.Do("kill troll", "kill troll");
                Assert.StartsWith("Silent ", Names.Display(world.Right));
                Plugin.NameChanges.Value = NameChanges.Live;
                Assert.Null(Names.Display(world.Right));
            }
        }

        [Fact]
        public void The_land_word_is_the_crafted_biome_or_where_most_kills_were()
        {
            using (var world = new World())
            {
                Plugin.BloodedKills.Value = 1;
                Plugin.LandMinKills.Value = 1;
                // The sword is made in Swamp and its kill is in Meadows. By default the crafted
                // biome gives Mire; MostKills switches to the land of most kills, and a
                // LandMinKills of one lets the single deer kill decide it.
                world.Do("biome Swamp", "craft sword", "biome Meadows", "kill deer");
                Assert.StartsWith("Blooded Mire ", Names.Display(world.Right));
                Plugin.LandWord.Value = LandWord.MostKills;
                Assert.StartsWith("Blooded Verdant ", Names.Display(world.Right));
            }
        }
    }
}
