/*
 * Turns a weapon's or shield's tallied deeds into a name made of a prefix, an element or land
 * word, a base word and a suffix, plus an engraving of its maker. Each name is read from one of
 * two tallies: the first owner's (Namer) or everyone's (All). Outside Sticky mode the name is
 * recomputed on every call. Under Sticky, Hold keeps one NameLock per tally that moves its prefix
 * and land only at milestones and its suffix only to a higher-ranked candidate, and NameOf writes
 * that lock back into the memory. The base word and the engraving are picked from a hash of maker
 * and prefab, and NameLock saves itself as a versioned, pipe-separated string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OdinsWeaponMemories
{
    internal static class Legend
    {
        /// <summary>
        /// The exact word Hold compares against to drop the prefix at the first kill; it carries
        /// rank 0, below every kill-earned rank.
        /// </summary>
        private const string Unblooded = "Unblooded";

        /// <summary>
        /// Indexed by renown tier minus one, so tier 1 reads "Blooded" and tier 5 reads
        /// "Legendary"; shields use the parallel list below.
        /// </summary>
        private static readonly string[] RenownWords = { "Blooded", "Seasoned", "Storied", "Fabled", "Legendary" };
        private static readonly string[] ShieldRenownWords = { "Dented", "Battered", "Storied", "Fabled", "Legendary" };
        /// <summary>
        /// Creature keys whose kills are summed toward the Hunt suffix.
        /// </summary>
        private static readonly string[] Prey = { "$enemy_deer", "$enemy_boar", "$enemy_boarpiggy", "$enemy_neck", "$enemy_hare", "$enemy_chicken", "$enemy_hen" };
        /// <summary>
        /// Renown tier from which the renown word always holds the prefix slot: tier 4 (Fabled) and
        /// tier 5 (Legendary) shut traits out.
        /// </summary>
        private const int FameTier = 4;

        /// <summary>Are earned names held? See the NameChanges config.</summary>
        internal static bool Sticky => Plugin.NameChanges.Value == NameChanges.Sticky;

        /// <summary>
        /// The LaterBearers setting decides whether the shown name reads the first owner's tally or
        /// the tally of every bearer.
        /// </summary>
        internal static string For(ItemDrop.ItemData item, WeaponMemory memory)
            => NameOf(item, memory, Plugin.LaterBearers.Value == LaterBearers.KeepNamersName);

        internal static string NamersName(ItemDrop.ItemData item, WeaponMemory memory)
            => NameOf(item, memory, namers: true);

        private static string NameOf(ItemDrop.ItemData item, WeaponMemory memory, bool namers)
        {
            // The profile feeds every later choice: its kind splits weapons from shields, its
            // elements pick the element word, and its prefab seeds the base word.
            WeaponProfile profile = WeaponProfile.Of(item);
            Tally tally = namers ? memory.Namer : memory.All;

            string crafted = CraftedLand(profile, memory, tally);

            if (!Sticky)
                return NameFrom(profile, memory.MakerName, tally, craftedLand: crafted);

            // Hold changes an existing lock in place but builds a new one when none is held, so
            // the result must be stored back into the memory or a first lock would be lost.
            NameLock held = Hold(profile, tally, namers ? memory.NamerLock : memory.AllLock);
            if (namers) memory.NamerLock = held; else memory.AllLock = held;

            // With LandWord set to CraftedBiome, the crafted land replaces the held land here, even
            // though the lock still tracks a land of its own.
            return Join(profile, memory.MakerName,
                held.Prefix,
                ElementOf(profile, Plugin.LandWord.Value == LandWord.CraftedBiome ? crafted : held.Land),
                Text(profile, held.Suffix));
        }

        // Backfill: a memory without a recorded land keeps the counter's majority,
        // which may differ from where the weapon was made.
        private static string CraftedLand(WeaponProfile w, WeaponMemory memory, Tally t)
        {
            // Returns null for any other LandWord setting, so NameOf then uses the held or freshly
            // ranked land.
            if (Plugin.LandWord.Value != LandWord.CraftedBiome) return null;
            if (memory.Land == null) memory.Land = "kept:" + LandOf(w, t);
            return memory.LandBiome;
        }

        /// <summary>The name this tally earns, read fresh rather than held.</summary>
        internal static string NameFrom(WeaponProfile w, string maker, Tally t, string craftedLand = null)
        {
            // Unlike Hold, the suffix here is simply the first candidate yielded, so the order of
            // SuffixCandidates is the priority for names that are not held.
            string land = Plugin.LandWord.Value == LandWord.CraftedBiome ? craftedLand : LandOf(w, t);
            return Join(w, maker, PrefixOf(w, t, out _), ElementOf(w, land), Text(w, SuffixCandidates(w, t).FirstOrDefault()));
        }

        private static string Join(WeaponProfile w, string maker, string prefix, string element, string suffix)
        {
            // A name needs a prefix or a suffix: an element or land word alone never yields a
            // name, and null tells callers nothing has been earned.
            if (prefix == null && suffix == null) return null;
            // Null and empty parts are dropped, so a missing element leaves no double space, e.g.
            // "Silent Blade of the Hunt".
            return string.Join(" ", new[] { prefix, element, BaseWord(w, Seed(w, maker)), suffix }
                .Where(s => !string.IsNullOrEmpty(s)));
        }

        /// <summary>Keep each line's lock in step with the counter, so the
        /// prefix and suffix are whatever the weapon had earned when it last earned
        /// something.</summary>
        internal static void KeepUp(ItemDrop.ItemData item, WeaponMemory memory)
        {
            // Runs only for Legend names under Sticky; the built names are thrown away, and only
            // the side effect on both locks matters. The two lines are independent, so their order
            // has no effect.
            if (Plugin.NameStyle.Value != NameStyle.Legend || !Sticky) return;
            NameOf(item, memory, namers: false);
            NameOf(item, memory, namers: true);
        }

        /// <summary>Has this weapon earned anything beyond a bare maker's name?
        ///
        /// Reads Namer rather than All: a later bearer's borrowed renown is not this
        /// maker's earned name. Under Sticky the line is held, so what gets judged is
        /// what the weapon still wears.</summary>
        internal static bool HasEarnedName(ItemDrop.ItemData item, WeaponMemory memory)
        {
            // An empty Namer tally short-circuits both paths below, so such a weapon never counts
            // as named, whatever its All tally holds.
            if (memory.Namer.IsEmpty) return false;
            if (Plugin.NameStyle.Value == NameStyle.Legend && Sticky)
                return NamersName(item, memory) != null;
            // The maker is passed as an empty string because it only seeds the base word, which
            // cannot turn a null result into a name.
            return NameFrom(WeaponProfile.Of(item), "", memory.Namer) != null;
        }

        private static bool IsShield(WeaponProfile w) => w.Kind == WeaponKind.Shields;

        /// <summary>
        /// A shield's currency is blocks and a weapon's is kills; renown, land share and milestones
        /// all count in this unit.
        /// </summary>
        private static int Count(WeaponProfile w, Tally t) => IsShield(w) ? t["block"] : t.Kills;

        /// <summary>
        /// Compares part/whole against percent without dividing, widening to long so large counts
        /// cannot overflow. For example, 3 of 10 at 30 percent gives 300 &gt;= 300, so it passes.
        /// </summary>
        private static bool Share(int part, int whole, int percent) => part * 100L >= whole * (long)percent;

        /// <summary>The five fame tiers' thresholds for this weapon's own currency --
        /// fixed counts, so a milestone always means the same number of deeds.</summary>
        internal static int[] Thresholds(bool shield)
        {
            int[] thresholds = shield
                ? new[] { Plugin.DentedBlocks.Value, Plugin.BatteredBlocks.Value, Plugin.StoriedBlocks.Value, Plugin.FabledBlocks.Value, Plugin.LegendaryBlocks.Value }
                : new[] { Plugin.BloodedKills.Value, Plugin.SeasonedKills.Value, Plugin.StoriedKills.Value, Plugin.FabledKills.Value, Plugin.LegendaryKills.Value };
            // Sorting means a misordered configuration still produces rising tiers, but the words
            // then follow the sorted order rather than the setting they came from.
            Array.Sort(thresholds);
            return thresholds;
        }

        /// <summary>
        /// The number of thresholds reached, from 0 to 5. With thresholds 10, 50, 100, 250 and 500,
        /// a count of 120 gives tier 3, which is "Storied".
        /// </summary>
        private static int RenownTier(int count, bool shield) => Thresholds(shield).Count(n => count >= n);

        /// <summary>The prefix word and its rank: a renown word ranks even, a trait
        /// odd, just above the renown it stands in for.</summary>
        private static string PrefixOf(WeaponProfile w, Tally t, out int rank)
        {
            bool shield = IsShield(w);
            int count = Count(w, t);
            rank = -1;

            // Only weapons can be Unblooded; a shield with no blocks goes through the renown path
            // and usually gets no prefix.
            if (!shield && count == 0)
            {
                // Fewer than ten hits, chops, mines and blocks combined leave the weapon without a
                // prefix, with rank -1.
                if (t["hit"] + t["chop"] + t["mine"] + t["block"] < 10) return null;
                rank = 0;   // sits below every kill-earned rank
                return Unblooded;
            }

            int renown = RenownTier(count, shield);
            string renownWord = renown == 0 ? null : (shield ? ShieldRenownWords : RenownWords)[renown - 1];

            // From Fabled on, renown holds the slot; below it an earned trait takes it.
            string trait = renown >= FameTier ? null : (shield ? ShieldTrait(t) : Trait(w, t, count));
            // Rank places a trait just above its own tier's renown word but below the next tier.
            // For example, tier 2 with the trait Silent gives rank 5, which a later "Storied" at
            // rank 6 outranks in Hold.
            if (trait != null) { rank = (renown * 2) + 1; return trait; }
            if (renownWord != null) rank = renown * 2;
            return renownWord;
        }

        /// <summary>The first trait this tally earns, in priority order. Share-based
        /// traits wait until the weapon has enough kills for the share to mean something.</summary>
        private static string Trait(WeaponProfile w, Tally t, int kills)
        {
            // Checks run in fixed order and the first match wins, so Ill-fated, Defiant and
            // Unyielding beat any share-based trait.
            int attacks = t["attack"], hits = t["attackhit"], deaths = t["death"];
            bool magic = w.Kind == WeaponKind.ElementalMagic || w.Kind == WeaponKind.BloodMagic;
            bool enough = kills >= Plugin.TraitMinKills.Value;
            // Magic weapons never earn Unerring or Wayward, however many attacks they make.
            bool enoughAttacks = !magic && attacks >= Plugin.AccuracyMinAttacks.Value;

            // Needs both a minimum number of deaths and at least one death per
            // IllFatedKillsPerDeath kills. With 5 deaths, a ratio of 10 and 50 kills, 50 >= 50
            // gives Ill-fated.
            if (deaths >= Plugin.IllFatedDeaths.Value && deaths * Plugin.IllFatedKillsPerDeath.Value >= kills) return "Ill-fated";
            if (t["clutch"] >= Plugin.DefiantKills.Value) return "Defiant";
            if (t["parry"] >= Plugin.UnyieldingParries.Value) return "Unyielding";

            if (enough && Share(t["sneak"], kills, Plugin.SilentShare.Value)) return "Silent";
            if (enough && Share(t["oneshot"], kills, Plugin.MercilessShare.Value)) return "Merciless";

            if (enoughAttacks && Share(hits, attacks, Plugin.UnerringAccuracy.Value)) return "Unerring";
            // Wayward is the low end: with 60 hits in 200 attacks and a 40 percent bar, 6000 >=
            // 8000 fails, so Wayward is returned.
            if (enoughAttacks && !Share(hits, attacks, Plugin.WaywardAccuracy.Value)) return "Wayward";

            if (enough && Share(t["night"], kills, Plugin.MoonlitShare.Value)) return "Moonlit";
            if (enough && Share(t["starred"], kills, Plugin.ProvenShare.Value)) return "Proven";

            if (t["block"] >= Plugin.SteadfastBlocks.Value) return "Steadfast";
            return null;
        }

        /// <summary>A shield's traits, judged against its blocks.</summary>
        private static string ShieldTrait(Tally t)
        {
            int blocks = t["block"], deaths = t["death"], parries = t["parry"];
            // Like the weapon checks, but measured against blocks instead of kills; Unyielding
            // also needs parries to make up a large enough share of blocks.
            if (deaths >= Plugin.IllFatedDeaths.Value && deaths * Plugin.ShieldIllFatedBlocksPerDeath.Value >= blocks) return "Ill-fated";
            if (parries >= Plugin.UnyieldingParries.Value && parries * Plugin.ShieldUnyieldingBlocksPerParry.Value >= blocks) return "Unyielding";
            return null;
        }

        private static string ElementOf(WeaponProfile w, string land)
        {
            // A shield carries no weapon elements; its land still answers.
            if (!IsShield(w))
            {
                // The strongest element wins; on a tie the stable sort keeps list order, so Fire
                // beats Frost, and so on down the list.
                var (percent, word) = new[] {
                    (w.Fire, "Ember"), (w.Frost, "Frost"), (w.Lightning, "Storm"), (w.Poison, "Venom"), (w.Spirit, "Hallowed"),
                }.OrderByDescending(e => e.Item1).First();
                // An element word, when present, always replaces the land word.
                if (percent > 0) return word;
            }
            // A null or unknown biome matches no case and returns null, so the land part is simply
            // left out.
            return LandWordFor(land);
        }

        internal static string LandOf(WeaponProfile w, Tally t)
        {
            bool shield = IsShield(w);
            var ranked = t.Ranked(shield ? "wardbiome:" : "biome:");
            int minimum = shield ? Plugin.ShieldLandMinBlocks.Value : Plugin.LandMinKills.Value;
            // The first ranked biome must reach the minimum count and also hold LandShare percent
            // of all kills or blocks; otherwise no land is named.
            if (ranked.Count == 0 || ranked[0].Value < minimum || !Share(ranked[0].Value, Count(w, t), Plugin.LandShare.Value)) return null;
            // The returned key is the bare biome name: Hold looks it up again with the prefix
            // added back, and only biomes with a word are accepted.
            return LandWordFor(ranked[0].Key) != null ? ranked[0].Key : null;
        }

        private static string LandWordFor(string biome) => biome switch
        {
            "Meadows" => "Verdant",
            "BlackForest" => "Shadow",
            "Swamp" => "Mire",
            "Mountain" => "Rime",
            "Plains" => "Sunscorched",
            "Mistlands" => "Mist",
            "AshLands" => "Ashen",
            "DeepNorth" => "Glacial",
            "Ocean" => "Tidal",
            _ => null,
        };

        private static string BaseWord(WeaponProfile w, uint seed)
        {
            string[] names = w.Kind switch
            {
                // A two-handed blade reads "Greatsword", not the redundant "Two-Handed Sword".
                WeaponKind.Swords => w.TwoHanded ? new[] { "Greatsword", "Greatblade" } : new[] { "Sword", "Blade", "Brand" },
                WeaponKind.Knives => new[] { "Knife", "Seax", "Dagger" },
                WeaponKind.Clubs => w.TwoHanded ? new[] { "Maul", "Sledge" } : new[] { "Club", "Mace", "Cudgel" },
                WeaponKind.Axes => w.TwoHanded ? new[] { "Greataxe", "Battleaxe" } : new[] { "Axe", "Hewer", "Bearded Axe" },
                WeaponKind.Spears => new[] { "Spear", "Javelin" },
                WeaponKind.Polearms => new[] { "Atgeir", "Halberd", "Glaive" },
                WeaponKind.Bows => new[] { "Bow", "Longbow", "Warbow" },
                WeaponKind.Crossbows => new[] { "Crossbow", "Arbalest" },
                WeaponKind.ElementalMagic => new[] { "Staff", "Rod" },
                WeaponKind.BloodMagic => new[] { "Staff", "Sceptre" },
                WeaponKind.Pickaxes => new[] { "Pick", "Pickaxe" },
                WeaponKind.Unarmed => new[] { "Knuckles", "Claws" },
                WeaponKind.Torches => new[] { "Torch", "Brand" },
                WeaponKind.Shields => ShieldWords(w.Prefab),
                _ => new[] { w.PlainName },
            };
            // The seed is reduced modulo the list length, so a seed of 7 with three words picks
            // index 1, "Blade". The seed depends only on maker and prefab, so the word never
            // changes for that weapon.
            return names[(int)(seed % (uint)names.Length)];
        }

        /// <summary>Three shield shapes, each with its own base words -- the prefab says which.</summary>
        private static string[] ShieldWords(string prefab)
        {
            // A null prefab is treated as empty, and matching ignores case; "tower" is tested
            // before "buckler".
            string p = (prefab ?? "").ToLowerInvariant();
            if (p.Contains("tower")) return new[] { "Tower Shield", "Wall" };
            if (p.Contains("buckler")) return new[] { "Buckler", "Targe" };
            return new[] { "Shield", "Targe", "Linden-board" };
        }

        /// <summary>Every suffix this weapon is eligible for, bosses first.
        /// Which one is fixed onto the weapon is Hold's call.</summary>
        private static IEnumerable<SuffixPart> SuffixCandidates(WeaponProfile w, Tally t)
        {
            // Shields have their own candidate list, and yield break keeps the weapon candidates
            // below from ever applying to them.
            if (IsShield(w))
            {
                // A shield keeps to the things it stood against.
                foreach (var b in t.Ranked("wardboss:"))
                    yield return new SuffixPart(SuffixKind.Boss, 0, b.Key);
                var blocked = BestByTier(t, "blocked:", out int bestBlockTier);
                if (blocked != null) yield return new SuffixPart(SuffixKind.Foe, bestBlockTier, blocked);

                // Feats use fixed counts, not configuration, and all sit at tier 1.
                if (t["parry"] >= 50)
                    yield return new SuffixPart(SuffixKind.Feat, 1, "turnedblade");
                if (t["block"] >= 500)
                    yield return new SuffixPart(SuffixKind.Feat, 1, "unbrokenwall");
                if (t["death"] >= 10)
                    yield return new SuffixPart(SuffixKind.Feat, 1, "manygraves");
                yield break;
            }

            foreach (var b in t.Ranked("boss:"))
                yield return new SuffixPart(SuffixKind.Boss, 0, b.Key);
            int hits = t["hit"];
            // A trade suffix needs at least 100 chops or mines and at least three times as many as
            // hits on creatures; at 1000 it rises to tier 2.
            if (t["chop"] >= 100 && t["chop"] >= hits * 3)
                yield return new SuffixPart(SuffixKind.Trade, t["chop"] >= 1000 ? 2 : 1, "chop");
            if (t["mine"] >= 100 && t["mine"] >= hits * 3)
                yield return new SuffixPart(SuffixKind.Trade, t["mine"] >= 1000 ? 2 : 1, "mine");
            int preyKills = Prey.Sum(p => t.KillsOf(p));
            int huntTier = Epithets.TierFor(preyKills);
            // A hunt suffix needs a hunt tier above zero and prey kills making up HuntShare
            // percent of all kills.
            if (huntTier > 0 && Share(preyKills, t.Kills, Plugin.HuntShare.Value))
                yield return new SuffixPart(SuffixKind.Hunt, huntTier, "");

            var bestFoe = BestByTier(t, "kill:", out int bestTier);
            if (bestFoe != null) yield return new SuffixPart(SuffixKind.Foe, bestTier, bestFoe);
            if (t["longshot"] >= 60)
                yield return new SuffixPart(SuffixKind.Feat, 1, "farmark");
            if (t["parry"] >= 50)
                yield return new SuffixPart(SuffixKind.Feat, 1, "turnedblade");
            if (t["death"] >= 10)
                yield return new SuffixPart(SuffixKind.Feat, 1, "manygraves");
        }

        // A suffix part, read as words.
        private static string Text(WeaponProfile w, SuffixPart s)
        {
            // A null suffix yields no text, so Join sees only the prefix.
            if (s == null) return null;
            bool shield = IsShield(w);
            switch (s.Kind)
            {
                case SuffixKind.Boss:
                {
                    string name = Epithets.CreatureName(s.Subject);
                    return shield ? "of the " + name + "-Ward" : "of " + name + "'s Fall";
                }
                // Only the "chop" and "mine" subjects have trade text; any other subject falls to
                // the default and yields null.
                case SuffixKind.Trade when s.Subject == "chop":
                    return s.Tier >= 2 ? "of the Felled Forest" : "of the Woodpile";
                case SuffixKind.Trade when s.Subject == "mine":
                    return s.Tier >= 2 ? "of the Deep Delve" : "of the Quarry";
                case SuffixKind.Hunt:
                    // Tier 3 and above reads Wild Hunt, tier 2 Long Hunt, and anything lower plain
                    // Hunt.
                    return s.Tier >= 3 ? "of the Wild Hunt" : s.Tier == 2 ? "of the Long Hunt" : "of the Hunt";
                case SuffixKind.Foe:
                {
                    string name = Epithets.CreatureName(s.Subject);
                    if (shield)
                        return s.Tier >= 3 ? "of the " + name + "'s Despair" : s.Tier == 2 ? "of the " + name + "-Wall" : "of the " + name + "-Ward";
                    return s.Tier >= 3 ? "of the " + name + "-Scourge" : s.Tier == 2 ? "of the " + name + "'s Bane" : "of " + name + "-Felling";
                }
                case SuffixKind.Feat:
                    return s.Subject switch
                    {
                        "farmark" => "of the Far Mark",
                        "turnedblade" => "of the Turned Blade",
                        "unbrokenwall" => "of the Unbroken Wall",
                        "manygraves" => "of Many Graves",
                        _ => null,
                    };
                // Kinds without a case here add no suffix text; if the prefix is also null, Join
                // then returns no name.
                default:
                    return null;
            }
        }

        private static string BestByTier(Tally t, string prefix, out int bestTier)
        {
            string best = null;
            bestTier = 0;
            foreach (var entry in t.Ranked(prefix))
            {
                int tier = Epithets.TierFor(entry.Value);
                // Only a strictly higher tier replaces the current best, so among equal tiers the
                // entry ranked first stays. Entries at tier 0 are never picked, and with none
                // above it the result is null and bestTier is 0.
                if (tier > bestTier) { bestTier = tier; best = entry.Key; }
            }
            return best;
        }

        // ---- The earned name, held: what this returns is already the weapon's name. ----

        // The prefix and land are reconsidered only at a milestone (or while unset);
        // a suffix moves whenever a candidate outranks the one held.
        private static NameLock Hold(WeaponProfile w, Tally t, NameLock held)
        {
            // The first call takes a full snapshot of the current prefix, land and first suffix,
            // with no milestone check.
            if (held == null)
            {
                held = new NameLock { At = Count(w, t), Land = LandOf(w, t), Suffix = SuffixCandidates(w, t).FirstOrDefault() };
                held.Prefix = PrefixOf(w, t, out held.PrefixRank);
                return held;
            }

            bool shield = IsShield(w);
            int count = Count(w, t);
            bool crossed = CrossedMilestone(held.At, count, shield);
            // At advances on every call, so each milestone is crossed only once and a later call
            // with the same count changes nothing.
            held.At = count;

            // An Unblooded word never outlives the first kill.
            bool firstBlood = !shield && held.Prefix == Unblooded && count > 0;
            // A null prefix is re-read on every call, so it appears as soon as one is earned,
            // without waiting for a milestone.
            if (crossed || held.Prefix == null || firstBlood)
            {
                string prefix = PrefixOf(w, t, out int rank);
                // Otherwise only a strictly higher rank replaces the held prefix. At first blood
                // the new word is taken even when it ranks lower or is null: for example,
                // Unblooded falls to nothing when the first renown threshold is still unreached.
                if (firstBlood || rank > held.PrefixRank)
                {
                    held.Prefix = prefix;
                    held.PrefixRank = prefix == null ? -1 : rank;
                }
            }

            if (crossed || held.Land == null)
            {
                string land = LandOf(w, t);
                string key = shield ? "wardbiome:" : "biome:";
                // The held land moves only to a different biome that has a strictly higher tally
                // than the held one, so a tie keeps the old land.
                if (land != null && land != held.Land && (held.Land == null || t[key + land] > t[key + held.Land]))
                    held.Land = land;
            }

            // Candidates are compared one after another against the current holder, so the suffix
            // ends up as the best candidate reached through this chain.
            foreach (var candidate in SuffixCandidates(w, t))
            {
                if (Outranks(candidate, held.Suffix, t, shield))
                    held.Suffix = candidate;
            }
            return held;
        }

        /// <summary>Did the count pass a fame threshold, or a multiple of the milestone step?</summary>
        internal static bool CrossedMilestone(int from, int to, bool shield)
        {
            // An equal or smaller count never counts as a milestone.
            if (to <= from) return false;
            if (Thresholds(shield).Any(n => n > from && n <= to)) return true;
            int step = Plugin.MilestoneStep.Value;
            // Integer division counts completed steps: from 48 to 51 with a step of 25 gives 2 >
            // 1, which is true. A step of zero or less disables step milestones.
            return step > 0 && to / step > from / step;
        }

        // Bosses beat everything else, and each other by how often they fell;
        // otherwise the higher tier, then the later kind.
        private static bool Outranks(SuffixPart candidate, SuffixPart held, Tally t, bool shield)
        {
            if (held == null) return true;
            bool boss = candidate.Kind == SuffixKind.Boss;
            bool heldBoss = held.Kind == SuffixKind.Boss;
            // A boss always beats a non-boss, in either direction.
            if (boss != heldBoss) return boss;
            if (boss)
            {
                string key = shield ? "wardboss:" : "boss:";
                // Between bosses, only strictly more falls win, so the held boss stays on a tie.
                return t[key + candidate.Subject] > t[key + held.Subject];
            }
            if (candidate.Tier != held.Tier) return candidate.Tier > held.Tier;
            // On equal tiers, the later-declared SuffixKind wins; a candidate equal in both tier
            // and kind never replaces the one held.
            return candidate.Kind > held.Kind;
        }

        private static readonly string[] Engravings =
        {
            "A faint engraving reads \"{0}\"",
            "A strange inscription: \"{0}\"",
            "Scratched runes spell out \"{0}\"",
            "Worn letters near the grip read \"{0}\"",
        };

        // Stable for this weapon and this maker.
        internal static string Engraving(ItemDrop.ItemData item, WeaponMemory memory)
            => string.IsNullOrEmpty(memory.MakerName) ? null : EngravingFor(WeaponProfile.Of(item), memory.MakerName);

        /// <summary>
        /// The seed is divided by 7 before the modulo. For example, a seed of 100 gives 14 % 4 = 2,
        /// which is "Scratched runes". The maker is formatted into the chosen line.
        /// </summary>
        internal static string EngravingFor(WeaponProfile w, string maker)
            => string.Format(Engravings[(Seed(w, maker) / 7u) % (uint)Engravings.Length], maker);

        // FNV-1a over maker and prefab: stable for this weapon and this maker.
        private static uint Seed(WeaponProfile w, string maker)
        {
            string seed = maker + "/" + w.Prefab;
            uint hash = 2166136261;
            // The multiplication wraps modulo 2^32, and each char is mixed in as its full 16-bit
            // value.
            foreach (char c in seed) unchecked { hash = (hash ^ c) * 16777619; }
            return hash;
        }
    }

    /// <summary>What a suffix is earned by, in the order SuffixCandidates lists them; on equal tiers
    /// Outranks lets the later kind win.</summary>
    internal enum SuffixKind { Boss, Trade, Hunt, Foe, Feat }

    /// <summary>One suffix, as data rather than text. Parse accepts only Kind values
    /// this build defines.</summary>
    internal sealed class SuffixPart
    {
        internal readonly SuffixKind Kind;
        internal readonly int Tier;
        internal readonly string Subject;

        internal SuffixPart(SuffixKind kind, int tier, string subject)
        {
            Kind = kind;
            Tier = tier;
            // A null subject becomes empty, so Text, Outranks and Serialize never see null.
            Subject = subject ?? "";
        }
    }

    internal sealed class NameLock
    {
        private const string FormatVersion = "v1";

        /// <summary>
        /// The kill or block count seen at the last Hold call, the start point for the next
        /// milestone check.
        /// </summary>
        internal int At;
        internal string Prefix;
        internal int PrefixRank = -1;   // the prefix's rank, held alongside the words
        /// <summary>
        /// A bare biome key as returned by LandOf, not its word.
        /// </summary>
        internal string Land;
        internal SuffixPart Suffix;

        internal string Serialize()
        {
            // The output reads as, for example, "v1|at=120|prefix=6:Storied|suffix=Trade:1:chop";
            // unset parts are left out, and the kind is written by its enum name.
            var s = new System.Text.StringBuilder(FormatVersion).Append("|at=").Append(At);
            if (Prefix != null) s.Append("|prefix=").Append(PrefixRank).Append(':').Append(Prefix);
            if (Land != null) s.Append("|land=").Append(Land);
            if (Suffix != null) s.Append("|suffix=").Append(Suffix.Kind).Append(':').Append(Suffix.Tier).Append(':').Append(Suffix.Subject);
            return s.ToString();
        }

        internal static NameLock Parse(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return null;
            var lines = raw.Split('|');
            // A missing or different version header returns null, which makes Hold rebuild the
            // lock from the current tally.
            if (lines[0] != FormatVersion) return null;
            var held = new NameLock();
            for (int i = 1; i < lines.Length; i++)
            {
                int eq = lines[i].IndexOf('=');
                // Entries with no '=', or with an empty key, are skipped, and unknown keys fall
                // through the switch unused.
                if (eq <= 0) continue;
                string key = lines[i].Substring(0, eq), value = lines[i].Substring(eq + 1);
                switch (key)
                {
                    case "at":
                        // A failed parse leaves At at 0.
                        int.TryParse(value, out held.At);
                        break;
                    case "prefix":
                    {
                        int colon = value.IndexOf(':');
                        // The value is split at the first colon, so the rank must be a number and
                        // the word non-empty but may itself contain colons; on failure the prefix
                        // stays null and the rank stays -1.
                        if (colon > 0 && colon < value.Length - 1 && int.TryParse(value.Substring(0, colon), out int rank))
                        {
                            held.PrefixRank = rank;
                            held.Prefix = value.Substring(colon + 1);
                        }
                        break;
                    }
                    case "land":
                        if (value.Length > 0) held.Land = value;
                        break;
                    case "suffix":
                        // The value is split into at most three parts, so a subject containing
                        // colons survives intact.
                        var part = value.Split(new[] { ':' }, 3);
                        // TryParse accepts any numeral; IsDefined keeps an unknown kind out.
                        if (part.Length == 3 && System.Enum.TryParse(part[0], out SuffixKind kind)
                            && System.Enum.IsDefined(typeof(SuffixKind), kind)
                            && int.TryParse(part[1], out int tier))
                            held.Suffix = new SuffixPart(kind, tier, part[2]);
                        break;
                }
            }
            // A lock that lists only "at" is still returned; Hold treats its null prefix and land
            // as unset and fills them on the next call.
            return held;
        }
    }
}
