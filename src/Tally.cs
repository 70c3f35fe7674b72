/*
 * Stores a weapon's memories as string keys mapped to positive counts. The mod adds events with
 * Add, keeps high-water marks with Max, and reads them back by exact key, by category prefix sum,
 * or as a ranked list. Serialize writes one sorted, pipe-delimited v2 line. Parse rebuilds a Tally
 * from v1 or v2 text, skipping anything it cannot read. CleanKey strips the delimiters from names
 * before they become keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OdinsWeaponMemories
{
    // Every number a weapon remembers, behind one key-to-count lookup. A key's prefix is
    // its category, e.g. kill:<Prefab> for one kind of creature (kill:Troll).
    //
    // The older "v1" format stored every kill as a bare prefab name. Parse reads both;
    // Serialize only ever writes v2.
    internal sealed class Tally
    {
        /// <summary>
        /// Written as the first piece of every serialized string, and checked by Parse to choose
        /// how keys are read.
        /// </summary>
        private const string FormatVersion = "v2";

        /// <summary>
        /// Ordinal comparison makes keys case-sensitive and independent of culture, so "kill:Troll"
        /// and "kill:troll" are two different entries.
        /// </summary>
        private readonly Dictionary<string, int> _counts =
            new Dictionary<string, int>(StringComparer.Ordinal);

        internal int this[string key]
        {
            // A missing key reads as 0 and is not added, so reading never grows the dictionary.
            get { int n; return _counts.TryGetValue(key, out n) ? n : 0; }
        }

        internal bool IsEmpty
        {
            get { return _counts.Count == 0; }
        }

        internal void Add(string key, int n = 1)
        {
            // Goes through the indexer, so a new key starts from 0. For example, Add("kill:Troll")
            // twice leaves 2.
            _counts[key] = this[key] + n;
        }

        // Records a running high-water mark rather than counting events.
        internal void Max(string key, int value)
        {
            if (value > this[key]) _counts[key] = value;
        }

        // The keys under one category, without the prefix, biggest count first (ties by
        // name, so the result never depends on Dictionary's enumeration order).
        internal List<KeyValuePair<string, int>> Ranked(string prefix)
        {
            // Matches on the raw prefix, so callers include the separator (for example "kill:").
            // Otherwise "kill" would also match any key merely starting with those letters. With
            // kill:Neck=9, kill:Boar=4 and kill:Troll=4, Ranked("kill:") gives Neck 9, Boar 4,
            // Troll 4.
            return _counts.Where(kv => kv.Key.StartsWith(prefix, StringComparison.Ordinal))
                          .Select(kv => new KeyValuePair<string, int>(kv.Key.Substring(prefix.Length), kv.Value))
                          .OrderByDescending(kv => kv.Value).ThenBy(kv => kv.Key, StringComparer.Ordinal)
                          .ToList();
        }

        internal int Sum(string prefix)
        {
            // Returns 0 when no key has the prefix.
            return _counts.Where(kv => kv.Key.StartsWith(prefix, StringComparison.Ordinal)).Sum(kv => kv.Value);
        }

        /// <summary>
        /// Recomputed from every kill: entry on each read, not cached.
        /// </summary>
        internal int Kills { get { return Sum("kill:"); } }

        internal int KillsOf(string creature)
        {
            return this["kill:" + creature];
        }

        internal string Serialize()
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder(FormatVersion);
            // Sorting by key makes the output depend only on the counts, not on insertion order.
            // Kill:Troll=3 plus kill:Boar=1 always gives "v2|kill:Boar=1|kill:Troll=3".
            foreach (KeyValuePair<string, int> entry in _counts.OrderBy(kv => kv.Key, StringComparer.Ordinal))
                s.Append('|').Append(entry.Key).Append('=').Append(entry.Value);
            return s.ToString();
        }

        internal static Tally Parse(string raw)
        {
            Tally tally = new Tally();
            // Null or empty text gives an empty Tally rather than an error.
            if (string.IsNullOrEmpty(raw)) return tally;

            string[] pieces = raw.Split('|');
            // v1 stored bare creature names, so "kill:" is put back on each. "v1|Troll=3" becomes
            // kill:Troll = 3, while v2 keys are used exactly as stored.
            string legacyPrefix = pieces[0] == "v1" ? "kill:" :
                                  pieces[0] == FormatVersion ? string.Empty : null;
            // An unknown version marker gives an empty Tally instead of guessing at the layout.
            if (legacyPrefix == null) return tally;

            for (int i = 1; i < pieces.Length; i++)
            {
                // LastIndexOf means only the text after the final '=' is taken as the count.
                int split = pieces[i].LastIndexOf('=');
                int value;
                // Skips pieces with no '=' or an empty key, a count that will not parse, and
                // counts of 0 or below. This is why a parsed Tally holds only positive values.
                if (split <= 0 || !int.TryParse(pieces[i].Substring(split + 1), out value) || value <= 0) continue;
                // Direct assignment, so if a key appears twice the later piece wins.
                tally._counts[legacyPrefix + pieces[i].Substring(0, split)] = value;
            }
            return tally;
        }

        // '|' and '=' are the format's own delimiters, and a custom creature's prefab is
        // whatever another mod calls it, so both come out here rather than corrupt the save.
        internal static string CleanKey(string name)
        {
            // Returns null for null or empty input. Trim runs after removal, so "|Troll " becomes
            // "Troll".
            return string.IsNullOrEmpty(name) ? null : name.Replace("|", string.Empty)
                                                            .Replace("=", string.Empty).Trim();
        }
    }
}
