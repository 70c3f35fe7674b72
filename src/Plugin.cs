/*
 * Loads the mod as a BepInEx plugin. On Awake it keeps the logger, binds every setting to the
 * config file and applies all Harmony patches in the assembly. After that it forwards each Unity
 * frame to KillTracker.Tick and removes its patches when destroyed. All settings live in static
 * ConfigEntry fields, so other code reads them through Plugin without an instance, and they stay
 * null until BindConfig has run. Each weapon kind gets its own on/off entry, kept in KindEnabled
 * and read through WeaponKinds.IsEnabled. The BindCount, BindShare and BindKind helpers fix the
 * accepted range or section for whole groups of entries.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace OdinsWeaponMemories
{
    // The values of the Naming settings, as their descriptions give them.
    internal enum NameStyle { Legend, Epithet }
    internal enum LaterBearers { KeepNamersName, EvolveWithNewBearer }
    internal enum NameChanges { Sticky, Live }
    internal enum LandWord { CraftedBiome, MostKills }

    /// <summary>
    /// BepInEx reads the id, display name and version from these constants, and Awake reuses Guid
    /// as the Harmony instance id.
    /// </summary>
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// The plugin id and the Harmony id are the same string, so UnpatchSelf in OnDestroy
        /// removes only the patches made under this id.
        /// </summary>
        public const string Guid = "talvira.valheim.odinsweaponmemories";
        public const string Name = "Odin's Weapon Memories";
        public const string Version = "0.1.5";

        /// <summary>
        /// Assigned first thing in Awake, so it is null for any code that runs before the plugin
        /// has loaded.
        /// </summary>
        internal static ManualLogSource Log;

        /// <summary>
        /// Every entry below is static and assigned only in BindConfig. Reading .Value before
        /// BindConfig runs throws, because the field is still null.
        /// </summary>
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> AnnounceEpithets;
        internal static ConfigEntry<int> TopFoes;

        /// <summary>
        /// These fields share their names with enum types. Inside Plugin a bare NameStyle therefore
        /// means the field, which is why BindConfig writes the defaults with the full
        /// OdinsWeaponMemories. prefix.
        /// </summary>
        internal static ConfigEntry<NameStyle> NameStyle;
        internal static ConfigEntry<LaterBearers> LaterBearers;
        internal static ConfigEntry<bool> ShowEngraving;
        internal static ConfigEntry<NameChanges> NameChanges;
        internal static ConfigEntry<int> MilestoneStep;
        internal static ConfigEntry<LandWord> LandWord;

        /// <summary>
        /// Renown thresholds. Kill counts apply to weapons and block counts to shields, five steps
        /// each.
        /// </summary>
        internal static ConfigEntry<int> BloodedKills, SeasonedKills, StoriedKills, FabledKills, LegendaryKills;
        internal static ConfigEntry<int> DentedBlocks, BatteredBlocks, StoriedBlocks, FabledBlocks, LegendaryBlocks;
        internal static ConfigEntry<int> TraitMinKills;
        /// <summary>
        /// Percent thresholds for the traits, each held to 1..100 by BindShare.
        /// </summary>
        internal static ConfigEntry<int> SilentShare, MercilessShare, MoonlitShare, ProvenShare;
        internal static ConfigEntry<int> AccuracyMinAttacks, UnerringAccuracy, WaywardAccuracy;
        internal static ConfigEntry<int> IllFatedDeaths, IllFatedKillsPerDeath;
        internal static ConfigEntry<int> ShieldIllFatedBlocksPerDeath;
        internal static ConfigEntry<int> DefiantKills;
        internal static ConfigEntry<int> UnyieldingParries;
        internal static ConfigEntry<int> ShieldUnyieldingBlocksPerParry;
        internal static ConfigEntry<int> SteadfastBlocks;
        internal static ConfigEntry<int> LandShare;
        internal static ConfigEntry<int> LandMinKills, ShieldLandMinBlocks;
        internal static ConfigEntry<int> HuntShare;

        internal static ConfigEntry<int> Tier1Kills;
        internal static ConfigEntry<string> Tier1Title;
        internal static ConfigEntry<int> Tier2Kills;
        internal static ConfigEntry<string> Tier2Title;
        internal static ConfigEntry<int> Tier3Kills;
        internal static ConfigEntry<string> Tier3Title;

        internal static ConfigEntry<bool> DamageBonus;
        internal static ConfigEntry<float> DamageBonusPerTier;
        internal static ConfigEntry<bool> LogKills;

        /// <summary>
        /// Filled by BindKind with one entry per WeaponKind. WeaponKind.None is never added, and
        /// WeaponKinds.IsEnabled treats any missing kind as off.
        /// </summary>
        internal static readonly Dictionary<WeaponKind, ConfigEntry<bool>> KindEnabled =
            new Dictionary<WeaponKind, ConfigEntry<bool>>();

        /// <summary>
        /// Kept so that OnDestroy can undo exactly the patches PatchAll applied.
        /// </summary>
        private Harmony _harmony;

        /// <summary>
        /// The order matters. The logger and config are ready before PatchAll, so a patched method
        /// that fires straight away already finds Log and every ConfigEntry assigned.
        /// </summary>
        private void Awake()
        {
            Log = Logger;
            BindConfig(Config);
            _harmony = new Harmony(Guid);
            // Patches every Harmony-annotated class in this assembly, not just one type.
            _harmony.PatchAll(typeof(Plugin).Assembly);
            Logger.LogInfo($"{Name} {Version} loaded. Odin is listening to the blades.");
        }

        /// <summary>
        /// Internal and static, taking the ConfigFile as a parameter instead of using this.Config,
        /// so it binds the same entries for whatever file it is given.
        /// </summary>
        internal static void BindConfig(ConfigFile config)
        {
            Enabled = config.Bind("General", "Enabled", true,
                "Turn the whole mod on or off. When off, weapons stop counting and show no epithets, but the memories already on them are kept.");
            AnnounceEpithets = config.Bind("General", "AnnounceEpithets", true,
                "Show a message in the middle of the screen when a weapon earns a new name or epithet.");
            // The range keeps the tooltip list between 1 and 8 creature kinds. BepInEx enforces it
            // on values read from the file.
            TopFoes = config.Bind("General", "TopFoes", 3,
                new ConfigDescription("How many kinds of creature the tooltip lists, most kills first.",
                    new AcceptableValueRange<int>(1, 8)));

            // The enum default has to be fully qualified because NameStyle alone resolves to the
            // field being assigned.
            NameStyle = config.Bind("Naming", "NameStyle", OdinsWeaponMemories.NameStyle.Legend,
                "Legend: the weapon earns a whole name from how it was used, e.g. \"Storied Frost Greataxe of the Troll's Bane\". " +
                "Epithet: the item keeps its name with one epithet added, e.g. \"Iron Sword, Troll-Feller\".");
            LaterBearers = config.Bind("Naming", "LaterBearers", OdinsWeaponMemories.LaterBearers.KeepNamersName,
                "What happens to a legend name when the weapon changes hands. KeepNamersName: it stays as its first bearer left it; new " +
                "bearers' deeds are still counted and shown. EvolveWithNewBearer: everyone's deeds keep shaping the name, and the tooltip " +
                "remembers what its first bearer called it. The maker's engraving stays either way.");
            ShowEngraving = config.Bind("Naming", "ShowEngraving", true,
                "Show the maker's name as an engraving in the tooltip. The maker is the crafter, or the first bearer for found weapons.");
            NameChanges = config.Bind("Naming", "NameChanges", OdinsWeaponMemories.NameChanges.Sticky,
                "Sticky: a word the weapon has earned stays until something strictly better replaces it, and is never lost because a share " +
                "dipped. The front word (renown or trait) and the land word are weighed again only at milestones (see MilestoneStep); the " +
                "suffix moves up whenever a better one is earned. Live: the name is rebuilt from the counts every time, so it can change " +
                "back and forth (the behaviour before this setting).");
            // Unlike most counts this allows 0, which the description gives as "only at the renown
            // thresholds".
            MilestoneStep = config.Bind("Naming", "MilestoneStep", 50,
                new ConfigDescription("Sticky only. Besides the [Renown] thresholds, the front and land words are also weighed again " +
                    "every this many kills (blocks for shields). 0: only at the renown thresholds.", new AcceptableValueRange<int>(0, 100000)));
            LandWord = config.Bind("Naming", "LandWord", OdinsWeaponMemories.LandWord.CraftedBiome,
                "The land part of the name, for weapons without an element of their own (Ember, Frost and so on keep theirs) and for " +
                "shields. CraftedBiome: the biome it was crafted in, fixed for good. Weapons from before this was recorded keep the land " +
                "they had when first seen, or none. MostKills: the land where at least LandShare of its kills (blocks for shields) happened.");

            // Each threshold is bound through BindCount on its own, so each accepts 1..100000
            // independently. The defaults rise 5, 25, 75, 200, 500.
            BloodedKills    = BindCount(config, "Renown", "BloodedKills",    5,   "Total kills for the first renown, Blooded.");
            SeasonedKills   = BindCount(config, "Renown", "SeasonedKills",   25,  "Total kills for Seasoned.");
            StoriedKills    = BindCount(config, "Renown", "StoriedKills",    75,  "Total kills for Storied.");
            FabledKills     = BindCount(config, "Renown", "FabledKills",     200, "Total kills for Fabled. From here on renown always beats traits.");
            LegendaryKills  = BindCount(config, "Renown", "LegendaryKills",  500, "Total kills for Legendary.");

            // Shield thresholds have their own entries and larger defaults (10 to 1000), because
            // they count blocks rather than kills.
            DentedBlocks     = BindCount(config, "Renown", "DentedBlocks",    10,   "Shields: blows turned aside for the first renown, Dented.");
            BatteredBlocks   = BindCount(config, "Renown", "BatteredBlocks",  50,   "Shields: blows turned aside for Battered.");
            StoriedBlocks    = BindCount(config, "Renown", "StoriedBlocks",   150,  "Shields: blows turned aside for Storied.");
            FabledBlocks     = BindCount(config, "Renown", "FabledBlocks",    400,  "Shields: blows turned aside for Fabled. From here on renown always beats traits.");
            LegendaryBlocks  = BindCount(config, "Renown", "LegendaryBlocks", 1000, "Shields: blows turned aside for Legendary.");

            // The trailing 0 lowers BindCount's minimum from 1, so TraitMinKills may be set to 0.
            TraitMinKills = BindCount(config, "Traits", "TraitMinKills", 20,
                "Kills a weapon needs before Silent, Merciless, Moonlit or Proven can be earned.", 0);

            // BindShare puts these under "Traits" with a 1..100 range. For example, 25 means at
            // least a quarter of the kills.
            SilentShare   = BindShare(config, "SilentShare",   25, "Silent: percent of kills on creatures that never saw it coming.");
            MercilessShare = BindShare(config, "MercilessShare", 25, "Merciless: percent of kills made from full health in one blow.");
            MoonlitShare  = BindShare(config, "MoonlitShare",  60, "Moonlit: percent of kills made at night.");
            ProvenShare   = BindShare(config, "ProvenShare",   50, "Proven: percent of kills on starred creatures.");

            AccuracyMinAttacks = BindCount(config, "Traits", "AccuracyMinAttacks", 50,
                "Swings and shots needed before Unerring or Wayward can be earned. Staffs never earn either.");
            UnerringAccuracy   = BindShare(config, "UnerringAccuracy", 85, "Unerring: percent of swings and shots that hit something, or better.");
            // Wayward is a ceiling, not a floor. Below 35 percent hits qualifies, while Unerring
            // needs 85 or more.
            WaywardAccuracy    = BindShare(config, "WaywardAccuracy",  35, "Wayward: fewer than this percent of swings and shots hit something.");

            IllFatedDeaths        = BindCount(config, "Traits", "IllFatedDeaths",  3, "Ill-fated: bearers who died holding it, at least this many (weapons and shields).");
            IllFatedKillsPerDeath = BindCount(config, "Traits", "IllFatedKillsPerDeath", 5, "Ill-fated weapons: no more than this many kills per bearer fallen.");
            ShieldIllFatedBlocksPerDeath = BindCount(config, "Traits", "ShieldIllFatedBlocksPerDeath", 20, "Ill-fated shields: no more than this many blocks per bearer fallen.");
            DefiantKills          = BindCount(config, "Traits", "DefiantKills", 5, "Defiant: kills made at death's door.");
            UnyieldingParries          = BindCount(config, "Traits", "UnyieldingParries", 25, "Unyielding: perfect parries (weapons and shields).");
            ShieldUnyieldingBlocksPerParry = BindCount(config, "Traits", "ShieldUnyieldingBlocksPerParry", 3, "Unyielding shields: no more than this many blocks per perfect parry.");
            SteadfastBlocks       = BindCount(config, "Traits", "SteadfastBlocks", 50, "Steadfast weapons: blows blocked with it.");

            // The extra argument overrides BindShare's default section, so this share is listed
            // under "Land and Hunt" instead of "Traits".
            LandShare = BindShare(config, "LandShare", 50,
                "LandWord = MostKills: percent of its kills (blocks for shields) one land needs for the land word.", "Land and Hunt");
            // The explicit 1 is the same as BindCount's default minimum, so neither land count can
            // be set to 0.
            LandMinKills = BindCount(config, "Land and Hunt", "LandMinKills", 10,
                "LandWord = MostKills: kills in that land before a weapon takes its land word.", 1);
            ShieldLandMinBlocks = BindCount(config, "Land and Hunt", "ShieldLandMinBlocks", 25,
                "LandWord = MostKills: blocks in that land before a shield takes its land word.", 1);
            HuntShare = BindShare(config, "HuntShare", 60,
                "\"of the Hunt\": percent of kills that must be deer, boar, necks, hares and the like. The hunt also needs Tier1Kills of them.", "Land and Hunt");

            // These tiers are bound directly rather than through BindCount because they must
            // accept 0. BindCount's minimum of 1 would make it impossible to turn a tier off.
            Tier1Kills = config.Bind("Epithets", "Tier1Kills", 10,
                new ConfigDescription("Kills of one kind of creature for the first tier: \"X-Felling\" in legend names, Tier1Title in epithet style. 0 turns this tier off.", new AcceptableValueRange<int>(0, 100000)));
            // A composite format string with {0} for the creature name. With the default, a troll
            // gives "Troll-Feller".
            Tier1Title = config.Bind("Epithets", "Tier1Title", "{0}-Feller",
                "First epithet, used when NameStyle is Epithet. {0} is the creature's name, e.g. \"{0}-Feller\" gives \"Troll-Feller\".");
            Tier2Kills = config.Bind("Epithets", "Tier2Kills", 50,
                new ConfigDescription("Kills of one kind of creature needed for the second epithet. 0 turns this tier off.", new AcceptableValueRange<int>(0, 100000)));
            Tier2Title = config.Bind("Epithets", "Tier2Title", "Bane of the {0}",
                "Second epithet, used when NameStyle is Epithet. {0} is the creature's name.");
            Tier3Kills = config.Bind("Epithets", "Tier3Kills", 150,
                new ConfigDescription("Kills of one kind of creature needed for the third epithet. 0 turns this tier off.", new AcceptableValueRange<int>(0, 100000)));
            Tier3Title = config.Bind("Epithets", "Tier3Title", "Scourge of the {0}",
                "Third epithet, used when NameStyle is Epithet. {0} is the creature's name.");

            DamageBonus = config.Bind("Bonus", "DamageBonus", false,
                "Off by default, so the mod stays purely cosmetic. When on, a weapon hits a little harder against kinds of creature it has " +
                "earned an epithet for.");
            // A float range of 0..5 percent per tier. At the top value, three tiers give +15%.
            DamageBonusPerTier = config.Bind("Bonus", "DamageBonusPerTier", 2f,
                new ConfigDescription("Extra damage in percent per epithet tier earned against that kind of creature (so 2 gives +2%, +4%, +6%). " +
                    "Only used when DamageBonus is on.", new AcceptableValueRange<float>(0f, 5f)));

            LogKills = config.Bind("Debug", "LogKills", false,
                "Write a line to the BepInEx log for every kill a weapon remembers. Handy for testing.");

            // The config key is kind.ToString(), so each line here appears in the "Weapons"
            // section under its enum name, e.g. Weapons.Swords.
            BindKind(config, WeaponKind.Swords,        true,  "Swords");
            BindKind(config, WeaponKind.Axes,          true,  "Axes and battleaxes, including woodcutting axes");
            BindKind(config, WeaponKind.Clubs,         true,  "Clubs, maces and sledges");
            BindKind(config, WeaponKind.Spears,        true,  "Spears (stabbing; thrown spears leave your hands and aren't counted)");
            BindKind(config, WeaponKind.Polearms,      true,  "Atgeirs and other polearms");
            BindKind(config, WeaponKind.Knives,        true,  "Knives and daggers");
            BindKind(config, WeaponKind.Shields,       true,  "Shields, which remember the blows they turned aside rather than kills");
            BindKind(config, WeaponKind.Bows,          true,  "Bows");
            BindKind(config, WeaponKind.Crossbows,     true,  "Crossbows");
            BindKind(config, WeaponKind.ElementalMagic, true, "Elemental magic staffs");
            BindKind(config, WeaponKind.BloodMagic,    true,  "Blood magic staffs");
            // Pickaxes, fists, torches and Other default to off, so they only count once a player
            // turns them on.
            BindKind(config, WeaponKind.Pickaxes,      false, "Pickaxes");
            BindKind(config, WeaponKind.Unarmed,       false, "Fist weapons (knuckles, claws)");
            BindKind(config, WeaponKind.Torches,       false, "Torches");
            BindKind(config, WeaponKind.Other,         false, "Any other weapon, e.g. from other mods, that trains a skill not listed here");
        }

        /// <summary>
        /// Shared range for count settings: min (default 1) up to 100000, checked by BepInEx.
        /// </summary>
        private static ConfigEntry<int> BindCount(ConfigFile config, string section, string key, int value, string what, int min = 1)
        {
            return config.Bind(section, key, value, new ConfigDescription(what, new AcceptableValueRange<int>(min, 100000)));
        }

        /// <summary>
        /// Shares are whole percents from 1 to 100. The section defaults to "Traits" unless the
        /// caller names another.
        /// </summary>
        private static ConfigEntry<int> BindShare(ConfigFile config, string key, int value, string what, string section = "Traits")
        {
            return config.Bind(section, key, value, new ConfigDescription(what, new AcceptableValueRange<int>(1, 100)));
        }

        /// <summary>
        /// Uses the dictionary indexer, so binding the same kind again replaces its entry instead
        /// of throwing on a duplicate key.
        /// </summary>
        private static void BindKind(ConfigFile config, WeaponKind kind, bool on, string what)
        {
            KindEnabled[kind] = config.Bind("Weapons", kind.ToString(), on,
                $"{what}: remember their deeds and earn names. When off they stop counting and show their plain name; memories already " +
                $"on them are kept.");
        }

        /// <summary>
        /// Unity calls this once per frame while the plugin object is active. All per-frame work is
        /// handed to KillTracker.Tick.
        /// </summary>
        private void Update()
        {
            KillTracker.Tick();
        }

        private void OnDestroy()
        {
            // The null-conditional covers the case where Awake ended before _harmony was created.
            _harmony?.UnpatchSelf();
        }
    }
}
