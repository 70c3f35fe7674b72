using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace OdinsWeaponMemories
{
    // What the weapon has been able to prove it did: the titles its kills earn, the tooltip
    // section that lists its deeds, and the damage bonus its titles grant.
    internal static class Epithets
    {
        // The configured tiers, ordered by the kills each one needs. A tier with no kills or
        // no title is left out.
        private static List<Tier> Tiers()
        {
            var tiers = new List<Tier>(3);
            Add(tiers, Plugin.Tier1Kills.Value, Plugin.Tier1Title.Value);
            Add(tiers, Plugin.Tier2Kills.Value, Plugin.Tier2Title.Value);
            Add(tiers, Plugin.Tier3Kills.Value, Plugin.Tier3Title.Value);
            // Sorted so the tier index follows kill order whatever order the config lists them in.
            tiers.Sort((a, b) => a.Kills.CompareTo(b.Kills));
            return tiers;
        }

        private static void Add(List<Tier> tiers, int kills, string title)
        {
            // Zero or negative kills, or a blank title, drop the tier and shift later ones down.
            if (kills <= 0 || string.IsNullOrWhiteSpace(title)) return;
            tiers.Add(new Tier { Kills = kills, Title = title });
        }

        // How many tiers a kill count has reached.
        internal static int TierFor(int kills)
        {
            // Counts thresholds met, so with tiers at 10, 50 and 100, 60 kills gives tier 2.
            return Tiers().Count(t => kills >= t.Kills);
        }

        // The title of a tier, with the creature's name filled into its {0}.
        internal static string Title(int tier, string creature)
        {
            List<Tier> tiers = Tiers();
            // Tier is 1-based; 0 or past the configured count has no title.
            if (tier <= 0 || tier > tiers.Count) return null;

            string name = CreatureName(creature);
            try
            {
                return string.Format(tiers[tier - 1].Title, name);
            }
            catch (FormatException)
            {
                // A pattern that is not a valid format string: replace its {0} by hand.
                return tiers[tier - 1].Title.Replace("{0}", name);
            }
        }

        // The creature's name in the player's language.
        internal static string CreatureName(string creature)
        {
            return Localize(creature);
        }

        // The weapon's highest title, for the one line beneath its name.
        internal static string Headline(Tally t)
        {
            string won = null;
            int tier = 0;
            foreach (KeyValuePair<string, int> foe in t.Ranked("kill:"))
            {
                int rank = TierFor(foe.Value);
                // Strictly greater, so on a tie the first foe in ranked order keeps the title.
                if (rank <= tier) continue;
                tier = rank;
                won = foe.Key;
            }
            return tier > 0 ? Title(tier, won) : null;
        }

        // The full accounting, for the hover: the kills, the titles beside them, the
        // struck percentage, the deeds, and how far off the next title is.
        internal static string TooltipSection(ItemDrop.ItemData item)
        {
            if (!Plugin.Enabled.Value || !WeaponMemory.CanRemember(item)) return null;
            WeaponMemory memory = WeaponMemory.Read(item);
            if (memory == null) return null;

            Tally t = memory.All;
            bool shield = WeaponKinds.Of(item) == WeaponKind.Shields;
            bool legend = Plugin.NameStyle.Value == NameStyle.Legend;

            var sb = new StringBuilder();
            if (t.IsEmpty)
            {
                string engraving = Plugin.ShowEngraving.Value ? Legend.Engraving(item, memory) : null;
                return engraving != null ? "\n\n<i>" + engraving + "</i>" : null;
            }

            sb.Append("\n\n<color=#D9A441>Weapon memories</color>");
            if (legend && Names.Display(item) != null)
                sb.Append("\nForged as: <color=orange>").Append(Localization.instance.Localize(item.m_shared.m_name)).Append("</color>");

            if (shield)
            {
                sb.Append("\nBlows turned aside: <color=orange>").Append(t["block"]).Append("</color>");
                AppendFoes(sb, item, t.Ranked("blocked:"), true);
                AppendDeeds(sb, t);
            }
            else
            {
                sb.Append("\nKills: <color=orange>").Append(t.Kills).Append("</color>");
                int swings = t["attack"];
                if (swings >= 10)
                {
                    // Clamped so hits never show above 100%; below 10 swings no percentage is
                    // shown.
                    int hit = Math.Min(t["attackhit"], swings);
                    // Integer division floors: 7 hits of 12 swings shows 58%.
                    sb.Append("   Struck true: <color=orange>").Append(hit * 100 / swings).Append("%</color>");
                }
                AppendFoes(sb, item, t.Ranked("kill:"), legend);
                AppendDeeds(sb, t);
                if (!legend)
                {
                    string next = NextGoal(t);
                    if (next != null) sb.Append("\nNext: ").Append(next);
                }
            }

            AppendBearers(sb, item, memory, legend);
            return sb.ToString();
        }

        private static void AppendFoes(StringBuilder sb, ItemDrop.ItemData item, List<KeyValuePair<string, int>> ranked, bool legend)
        {
            // TopFoes caps the list; the remainder is summed as "and N other kinds".
            int shown = Math.Min(ranked.Count, Plugin.TopFoes.Value);
            for (int i = 0; i < shown; i++)
            {
                KeyValuePair<string, int> foe = ranked[i];
                sb.Append("\n  ").Append(CreatureName(foe.Key)).Append(": <color=orange>").Append(foe.Value).Append("</color>");

                int rank = TierFor(foe.Value);
                // The legend style shows no title beside each foe.
                if (rank > 0 && !legend) sb.Append(" <color=#D9A441>").Append(Title(rank, foe.Key)).Append("</color>");

                float bonus = DamageMultiplier(item, foe.Key);
                if (bonus > 1f)
                    sb.Append(" <color=#8FBF6A>+").Append(Math.Round((bonus - 1f) * 100f, 1)).Append("% dmg</color>");
            }
            if (ranked.Count > shown)
                sb.Append("\n  and ").Append(ranked.Count - shown).Append(ranked.Count - shown == 1 ? " other kind" : " other kinds");
        }

        private static void AppendDeeds(StringBuilder sb, Tally t)
        {
            string toll = Feats(t);
            if (toll != null) sb.Append("\nDeeds: ").Append(toll);
        }

        private static string Feats(Tally t)
        {
            var parts = new List<string>();
            foreach (KeyValuePair<string, int> b in t.Ranked("boss:"))
                parts.Add("felled " + CreatureName(b.Key));
            foreach (KeyValuePair<string, int> w in t.Ranked("wardboss:"))
                parts.Add("stood against " + CreatureName(w.Key));
            Count(parts, t["sneak"], "unseen kill", "unseen kills");
            Count(parts, t["oneshot"], "single-blow kill", "single-blow kills");
            Count(parts, t["clutch"], "kill at death's door", "kills at death's door");
            Count(parts, t["starred"], "starred foe", "starred foes");
            // Only shots of 20 m or more are worth a line.
            if (t["longshot"] >= 20) parts.Add("longest shot " + t["longshot"] + " m");
            Count(parts, t["parry"], "perfect parry", "perfect parries");
            Count(parts, t["block"], "block", "blocks");
            Count(parts, t["chop"], "axe-stroke on wood", "axe-strokes on wood");
            Count(parts, t["mine"], "strike on stone", "strikes on stone");
            Count(parts, t["death"], "bearer fallen", "bearers fallen");
            return parts.Count == 0 ? null : string.Join(", ", parts);
        }

        private static void Count(List<string> parts, int n, string one, string many)
        {
            if (n > 0) parts.Add(n + " " + (n == 1 ? one : many));
        }

        // The engraving, and in the legend style who named the weapon and what followed.
        private static void AppendBearers(StringBuilder sb, ItemDrop.ItemData item, WeaponMemory memory, bool legend)
        {
            if (Plugin.ShowEngraving.Value)
            {
                string engraving = Legend.Engraving(item, memory);
                if (engraving != null) sb.Append("\n<i>").Append(engraving).Append("</i>");
            }

            if (!legend) return;
            if (string.IsNullOrEmpty(memory.NamerName)) return;   // no namer on file

            string since = Legend.NameFrom(WeaponProfile.Of(item), memory.MakerName, memory.Namer, memory.LandBiome);
            // Only shown when the namer differs from the maker and a name was given.
            if (memory.NamerName != memory.MakerName && since != null)
                sb.Append("\nNamed in the hands of <color=orange>").Append(memory.NamerName).Append("</color>");

            if (Plugin.LaterBearers.Value == LaterBearers.KeepNamersName)
            {
                // Kills the weapon made after its naming, as the whole tally less the namer's
                // share.
                int since_naming = memory.All.Kills - memory.Namer.Kills;
                if (since_naming > 0 && since != null)
                    sb.Append("\nKills since it left ").Append(memory.NamerName).Append("'s hands: <color=orange>").Append(since_naming).Append("</color>");
            }
            else
            {
                // The name it was given, where it now goes by another.
                if (since != null && since != Legend.For(item, memory))
                    sb.Append("\nOnce called <color=orange>").Append(since).Append("</color>");
            }
        }

        // How far off the next title is, for the player who wants to know what to kill next.
        private static string NextGoal(Tally t)
        {
            List<Tier> tiers = Tiers();

            string best = null;
            int bestGap = int.MaxValue, bestTier = 0;
            foreach (KeyValuePair<string, int> foe in t.Ranked("kill:"))
            {
                int reached = TierFor(foe.Value);
                // Foes that reached the top tier have no next goal.
                if (reached >= tiers.Count) continue;
                // Indexing by reached gives the next tier: 12 kills with tiers 10 and 50 is 38 to
                // go.
                int gap = tiers[reached].Kills - foe.Value;
                // Strictly smaller, so on a tie the earlier ranked foe stays the goal.
                if (gap >= bestGap) continue;
                bestGap = gap;
                best = foe.Key;
                bestTier = reached + 1;
            }
            return best == null ? null : Title(bestTier, best) + " in " + bestGap + (bestGap == 1 ? " kill" : " kills");
        }

        // The bonus a weapon has earned upon one kind of creature: each tier adds its
        // configured percentage.
        internal static float DamageMultiplier(ItemDrop.ItemData item, string creature)
        {
            if (!Plugin.Enabled.Value || !Plugin.DamageBonus.Value) return 1f;
            WeaponMemory memory = WeaponMemory.Read(item);
            if (memory == null) return 1f;

            int tier = TierFor(memory.All.KillsOf(creature));
            // Linear per tier: three tiers at 5% give 1.15, none gives exactly 1.
            return 1f + tier * Plugin.DamageBonusPerTier.Value / 100f;
        }

        // How the names are spelled: through the game's localization once it is loaded.
        internal static Func<string, string> Localize = text =>
            Localization.instance != null ? Localization.instance.Localize(text) : text;

        private struct Tier
        {
            public int Kills;
            public string Title;
        }
    }
}
