/*
 * The start: does the host's part for the plug-in. It loads Plugin as BepInEx does (config folder,
 * Plugin on a GameObject, Awake), sets up a small world of stand-ins, then plays the game from
 * typed lines, one action a line, running one frame (Plugin's Update) after each, and destroys the
 * plug-in at the end of input. What the game would show is printed: tooltips, hover texts, centre
 * messages, console lines and the log. Type "help" for the actions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx;
using UnityEngine;
using Object = UnityEngine.Object;

namespace OdinsWeaponMemories.Example
{
    /// <summary>
    /// Entry point: feeds each line of standard input to one Game and ends the game when input runs
    /// out.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The first command-line argument, if there is one, is the plug-in's config folder;
            // otherwise it is "BepInEx/config" under the working directory.
            var game = new Game(args.Length > 0 ? args[0] : "BepInEx/config");
            string line;
            while ((line = Console.ReadLine()) != null) game.Do(line);
            // Runs only once ReadLine returns null at the end of input, so the plug-in is
            // destroyed exactly once, after the last frame.
            game.Quit();
        }
    }

    /// <summary>The host and its world: the loader's GameObject with the plug-in, the game's screens,
    /// the players and the creatures they meet.</summary>
    public sealed class Game
    {
        /// <summary>
        /// Printed by "help"; lists the weapon and creature keys that the Weapons and Creatures
        /// tables accept.
        /// </summary>
        private const string Help =
            "give <weapon> | craft <weapon> | upgrade | hold <weapon> [left] | attack <creature> [miss] [at <metres>] [stars <n>] [unaware]\n" +
            "kill <creature> [options as attack] | block <creature> [timed] | chop | log | mine | time <hour> | biome <Biome>\n" +
            "health <hp> | die | player <name> | tooltip | ground | console <line> | help\n" +
            "weapons: sword battleaxe axe bow firestaff shield pickaxe; creatures: deer boar neck greydwarf troll eikthyr (a boss)";

        // key: prefab, token, name, type, skill, damage, fire damage
        private static readonly Dictionary<string, (string Prefab, string Token, string Word, ItemDrop.ItemData.ItemType Type, Skills.SkillType Skill, float Damage, float Fire)> Weapons =
            new Dictionary<string, (string, string, string, ItemDrop.ItemData.ItemType, Skills.SkillType, float, float)>
            {
                // Prefab is also the name of the drop prefab's GameObject, which "hold" matches
                // against. The fire staff deals only fire damage, and the shield has no skill and
                // no damage.
                ["sword"] = ("SwordIron", "$item_sword_iron", "Iron Sword", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Swords, 55, 0),
                ["battleaxe"] = ("Battleaxe", "$item_battleaxe", "Battleaxe", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.Axes, 70, 0),
                ["axe"] = ("AxeIron", "$item_axe_iron", "Iron Axe", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Axes, 40, 0),
                ["bow"] = ("BowFineWood", "$item_bow_finewood", "Fine Bow", ItemDrop.ItemData.ItemType.Bow, Skills.SkillType.Bows, 45, 0),
                ["firestaff"] = ("StaffFireball", "$item_stafffireball", "Staff of Embers", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.ElementalMagic, 0, 60),
                ["shield"] = ("ShieldBanded", "$item_shield_banded", "Banded Shield", ItemDrop.ItemData.ItemType.Shield, Skills.SkillType.None, 0, 0),
                ["pickaxe"] = ("PickaxeIron", "$item_pickaxe_iron", "Iron Pickaxe", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.Pickaxes, 30, 0),
            };

        // key: token, name, health, blow, boss
        private static readonly Dictionary<string, (string Token, string Word, float Health, float Blow, bool Boss)> Creatures =
            new Dictionary<string, (string, string, float, float, bool)>
            {
                // Health is the creature's starting health. Blow is only the damage that "block"
                // aims at the player; the creature never swings on its own.
                ["deer"] = ("$enemy_deer", "Deer", 10, 0, false),
                ["boar"] = ("$enemy_boar", "Boar", 10, 5, false),
                ["neck"] = ("$enemy_neck", "Neck", 5, 5, false),
                ["greydwarf"] = ("$enemy_greydwarf", "Greydwarf", 40, 10, false),
                ["troll"] = ("$enemy_troll", "Troll", 600, 40, false),
                ["eikthyr"] = ("$enemy_eikthyr", "Eikthyr", 500, 30, true),
            };

        /// <summary>
        /// The plug-in's GameObject. It receives one Update message per typed line and is destroyed
        /// by Quit.
        /// </summary>
        private readonly GameObject _host;
        private readonly Terminal _terminal;
        private readonly InventoryGui _bench;
        private readonly InventoryGrid _grid;
        private readonly UITooltip _tooltip;
        /// <summary>
        /// Players are kept by name, so switching back to a name returns the same Player with its
        /// inventory and hands.
        /// </summary>
        private readonly Dictionary<string, Player> _players = new Dictionary<string, Player>();
        /// <summary>
        /// The last creature made for each kind key. Find reuses it until it is dead, then replaces
        /// it.
        /// </summary>
        private readonly Dictionary<string, Character> _alive = new Dictionary<string, Character>();

        public Game(string configFolder)
        {
            // Each token is registered without its leading '$' under its display name; Word and
            // Hold then print that name through Localize.
            foreach (var w in Weapons.Values) Localization.instance.AddWord(w.Token.Substring(1), w.Word);
            foreach (var c in Creatures.Values) Localization.instance.AddWord(c.Token.Substring(1), c.Word);

            // The loader's part: the config folder, then the plug-in on its own GameObject.
            Paths.ConfigPath = configFolder;
            _host = new GameObject("BepInEx_Manager");
            _host.AddComponent<Plugin>();

            // The game's part: its screens, then the first player.
            var main = new GameObject("_GameMain");
            // The screens share one GameObject. The bench serves craft and upgrade, the grid and
            // tooltip serve "tooltip", and the terminal serves "console".
            main.AddComponent<MessageHud>();
            _terminal = main.AddComponent<Terminal>();
            _bench = main.AddComponent<InventoryGui>();
            _grid = main.AddComponent<InventoryGrid>();
            _tooltip = main.AddComponent<UITooltip>();
            // A new world: the first player takes nothing over from a player of an earlier one.
            Player.m_localPlayer = null;
            // The first player gets ID 1001, because the count is 1 once it is stored, and 100
            // health.
            Switch("Astrid");
        }

        /// <summary>
        /// Null only until the constructor's Switch runs; every action after that reads the local
        /// player through this property.
        /// </summary>
        public Player Player => Player.m_localPlayer;

        /// <summary>One typed line: one action, then one frame.</summary>
        public void Do(string line)
        {
            // Runs of spaces give no empty words, so "attack  boar" and "attack boar" are the
            // same.
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with '#' do nothing, but they still run a frame
            // below.
            if (words.Length > 0 && !words[0].StartsWith("#"))
            {
                try
                {
                    // Only the action word is lower-cased, so weapon and creature keys must be
                    // typed in lower case. The console action gets the whole trimmed line.
                    Act(words[0].ToLowerInvariant(), words.Skip(1).ToArray(), line.Trim());
                }
                catch (Exception e) when (e is KeyNotFoundException || e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is InvalidOperationException)
                {
                    // Only these exception kinds are reported: a missing word (IndexOutOfRange),
                    // an unknown key (KeyNotFound), a bad number (Format), a bad biome or unknown
                    // action (Argument), and no match in First or Last (InvalidOperation). Any
                    // other exception ends the program.
                    Console.WriteLine("Can't do that: " + e.Message + " (type help)");
                }
            }
            // The frame runs whether or not the action succeeded.
            _host.SendMessage("Update");
        }

        /// <summary>The end of input: the loader destroys the plug-in.</summary>
        public void Quit() => Object.Destroy(_host);

        private void Act(string action, string[] args, string line)
        {
            // Read before the action changes anything. Upgrade, tooltip and ground act on this
            // item.
            ItemDrop.ItemData held = Player?.GetCurrentBlocker();
            switch (action)
            {
                case "give": Hold(Add(args[0], crafted: false), args); break;
                case "craft": Hold(Add(args[0], crafted: true), args); break;
                // The upgrade item is set only for this one DoCrafting call and cleared
                // afterwards. Then whatever now sits in the held item's grid slot is held again,
                // and its quality is printed.
                case "upgrade":
                    _bench.m_craftUpgradeItem = held ?? throw new ArgumentException("nothing in hand");
                    _bench.DoCrafting(Player);
                    _bench.m_craftUpgradeItem = null;
                    Hold(Player.GetInventory().GetItemAt(held.m_gridPos.x, held.m_gridPos.y), new string[0]);
                    break;
                case "hold":
                    // Takes the last matching item in GetAllItems order. The words after the
                    // weapon go to Hold, so "left" still counts.
                    Hold(Player.GetInventory().GetAllItems().Last(i => i.m_dropPrefab.name == Weapons[args[0]].Prefab), args.Skip(1).ToArray());
                    break;
                case "attack": Attack(Find(args), args); break;
                case "kill":
                    Character foe = Find(args);
                    // Stops when the foe dies, when an attack cannot land (no weapon, or "miss"),
                    // or after 1000 attacks. At 70 a blow with no bonus, the 600-health troll dies
                    // on the ninth: eight blows make 560, nine make 630.
                    for (int i = 0; i < 1000 && !foe.IsDead() && Attack(foe, args); i++) { }
                    break;
                case "block":
                    Character striker = Find(args);
                    // "timed" puts the guard up 0.1 s ago, inside KillTracker's 0.25 s parry
                    // window; otherwise it is 1 s, outside that window.
                    Player.m_blockTimer = args.Contains("timed") ? 0.1f : 1f;
                    var blow = new HitData { m_damage = { m_damage = Creatures[args[0]].Blow } };
                    blow.SetAttacker(striker);
                    float before = Player.GetHealth();
                    Player.Damage(blow);
                    // The guard is lowered again so later hits on the player are not blocked.
                    Player.m_blockTimer = -1f;
                    // The result is judged only by whether health dropped.
                    Console.WriteLine(Player.GetHealth() < before ? $"The {Word(striker)} hits you." : $"You block the {Word(striker)}.");
                    break;
                // Each of these actions makes a fresh target and strikes it once with the current
                // weapon.
                case "chop": new GameObject("Beech").AddComponent<TreeBase>().Damage(Swing()); break;
                case "log": new GameObject("Log").AddComponent<TreeLog>().Damage(Swing()); break;
                case "mine": new GameObject("Rock").AddComponent<MineRock>().Damage(Swing()); break;
                // Hours map onto the day fraction: "time 21" gives 21 / 24 = 0.875.
                case "time": EnvMan.s_dayFraction = float.Parse(args[0], CultureInfo.InvariantCulture) / 24f; break;
                // Case-insensitive, so "biome blackforest" is accepted.
                case "biome": Player.m_currentBiome = (Heightmap.Biome)Enum.Parse(typeof(Heightmap.Biome), args[0], true); break;
                case "health": Player.SetHealth(float.Parse(args[0], CultureInfo.InvariantCulture)); break;
                case "die":
                    // The blow equals the current health. Health is then refilled, and hands and
                    // inventory are left as they were.
                    Player.Damage(new HitData { m_damage = { m_damage = Player.GetHealth() } });
                    Console.WriteLine("You die, and wake at your bed with what you held.");
                    Player.SetHealth(Player.GetMaxHealth());
                    break;
                case "player": Switch(args[0]); break;
                case "tooltip":
                    _grid.CreateItemTooltip(held ?? throw new ArgumentException("nothing in hand"), _tooltip);
                    Console.WriteLine($"== {_tooltip.m_topic} ==\n{_tooltip.m_text}");
                    break;
                case "ground":
                    // The drop wraps the held item itself and is never removed, so the item stays
                    // in the inventory.
                    var drop = new GameObject("Drop").AddComponent<ItemDrop>();
                    drop.m_itemData = held ?? throw new ArgumentException("nothing in hand");
                    Console.WriteLine($"Hover: {drop.GetHoverText()}\nName: {drop.GetHoverName()}");
                    break;
                // Cutting the action word's length off the trimmed line leaves the command with
                // its original case.
                case "console": _terminal.TryRunCommand(line.Substring(action.Length).Trim()); break;
                case "help": Console.WriteLine(Help); break;
                default: throw new ArgumentException("unknown action " + action);
            }
        }

        /// <summary>A weapon into the inventory: found, or made at the bench by the player.</summary>
        private ItemDrop.ItemData Add(string key, bool crafted)
        {
            var w = Weapons[key];
            var prefab = new GameObject(w.Prefab).AddComponent<ItemDrop>();
            // The drop prefab points at its own GameObject, whose name "hold" later matches.
            prefab.m_itemData.m_dropPrefab = prefab.gameObject;
            prefab.m_itemData.m_shared = new ItemDrop.ItemData.SharedData
            {
                m_name = w.Token, m_description = "The " + w.Word + ", as the smiths make it.", m_itemType = w.Type, m_skillType = w.Skill,
                m_damages = { m_damage = w.Damage, m_fire = w.Fire },
            };
            if (!crafted)
            {
                // A found weapon skips the bench, so it reaches KillTracker with no maker. Its
                // first bearer is engraved on its first deed.
                Player.GetInventory().AddItem(prefab.m_itemData);
                return prefab.m_itemData;
            }
            // The crafted item is the one not in the inventory before DoCrafting. If none appears,
            // First throws and Do reports it.
            var before = new HashSet<ItemDrop.ItemData>(Player.GetInventory().GetAllItems());
            _bench.m_craftItem = prefab;
            _bench.DoCrafting(Player);
            return Player.GetInventory().GetAllItems().First(i => !before.Contains(i));
        }

        /// <summary>Bows and shields go to the left hand, the rest to the right, unless "left" is asked; a
        /// two-handed item frees the other hand.</summary>
        private void Hold(ItemDrop.ItemData item, string[] args)
        {
            var type = item.m_shared.m_itemType;
            // Bows are two-handed in TwoHanded, so a bow always ends up alone in the left hand.
            bool left = args.Contains("left") || type == ItemDrop.ItemData.ItemType.Bow || type == ItemDrop.ItemData.ItemType.Shield;
            ItemDrop.ItemData other = left ? Player.m_rightItem : Player.m_leftItem;
            // The other hand's item is dropped from hand if it is this same item or if either item
            // is two-handed. With a sword in the right hand, "hold shield" keeps both; "hold
            // battleaxe" then empties the left hand.
            if (other == item || TwoHanded(item) || TwoHanded(other)) other = null;
            Player.m_leftItem = left ? item : other;
            Player.m_rightItem = left ? other : item;
            Console.WriteLine($"You hold the {Localization.instance.Localize(item.m_shared.m_name)} (quality {item.m_quality}) in your {(left ? "left" : "right")} hand.");
        }

        /// <summary>
        /// A null item counts as one-handed, so an empty hand never clears the other.
        /// </summary>
        private static bool TwoHanded(ItemDrop.ItemData item) =>
            item != null && (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Bow || item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon);

        /// <summary>The living creature of that kind, or a new one made with the line's options.</summary>
        private Character Find(string[] args)
        {
            var c = Creatures[args[0]];
            // A living creature is reused as it is, and this line's stars, at and unaware options
            // are ignored.
            if (_alive.TryGetValue(args[0], out Character creature) && !creature.IsDead()) return creature;
            creature = new GameObject(c.Word).AddComponent<Character>();
            creature.m_name = c.Token;
            creature.m_health = c.Health;
            creature.m_boss = c.Boss;
            // "stars 2" gives level 3. KillTracker counts any level above 1 as starred.
            creature.m_level = 1 + Option(args, "stars", 0);
            creature.m_baseAI = creature.gameObject.AddComponent<BaseAI>();
            // "unaware" leaves the creature unalerted, which KillTracker records as a sneak kill.
            creature.m_baseAI.m_alerted = !args.Contains("unaware");
            // The distance sits on the x axis, in whole metres only, and defaults to 2.
            creature.transform.position = new Vector3(Option(args, "at", 2), 0, 0);
            return _alive[args[0]] = creature;
        }

        /// <summary>One attack; false when it cannot land.</summary>
        private bool Attack(Character foe, string[] args)
        {
            // StartAttack runs before the miss check, so KillTracker's StartAttack postfix counts
            // a missed swing as an attack.
            if (!Player.StartAttack(foe, false))
            {
                Console.WriteLine("You have nothing to attack with.");
                return false;
            }
            if (args.Contains("miss"))
            {
                Console.WriteLine($"You miss the {Word(foe)}.");
                return false;
            }
            foe.Damage(Swing());
            // Health is printed rounded to whole points.
            Console.WriteLine(foe.IsDead() ? $"The {Word(foe)} dies." : $"You hit the {Word(foe)} ({foe.GetHealth():0}/{foe.GetMaxHealth():0}).");
            return true;
        }

        /// <summary>A blow of the player's current weapon.</summary>
        private HitData Swing()
        {
            // With no current weapon, the blow deals a flat 5 damage.
            var hit = new HitData { m_damage = Player.GetCurrentWeapon()?.GetDamage() ?? new HitData.DamageTypes { m_damage = 5 } };
            // KillTracker credits only hits whose attacker is the local player.
            hit.SetAttacker(Player);
            return hit;
        }

        /// <summary>Another bearer becomes the local player, and takes what the last one held.</summary>
        private void Switch(string name)
        {
            Player last = Player.m_localPlayer;
            if (!_players.TryGetValue(name, out Player player))
            {
                player = _players[name] = new GameObject(name).AddComponent<Player>();
                player.m_playerName = name;
                // IDs follow the order players are first met: 1001, 1002, and so on.
                player.m_playerID = 1000 + _players.Count;
                player.m_health = 100;
            }
            Player.m_localPlayer = player;
            Console.WriteLine($"You are {name}.");
            // A first player, or switching to the player already in control, hands nothing over.
            if (last == null || last == player) return;
            // Only the held items change inventories; everything else stays with the last player.
            // KillTracker's Remember then passes the namer to the new bearer unless the weapon has
            // earned its name.
            foreach (ItemDrop.ItemData item in new[] { last.m_rightItem, last.m_leftItem }.Where(i => i != null))
            {
                last.GetInventory().RemoveItem(item);
                player.GetInventory().AddItem(item);
            }
            player.m_rightItem = last.m_rightItem;
            player.m_leftItem = last.m_leftItem;
            // The last player's hands are emptied, so an item is never held by two players.
            last.m_rightItem = last.m_leftItem = null;
        }

        private static string Word(Character c) => Localization.instance.Localize(c.m_name);

        private static int Option(string[] args, string name, int otherwise)
        {
            int at = Array.IndexOf(args, name);
            // The option's value is the next word. A name with nothing after it gives the default,
            // and a non-number throws FormatException.
            return at >= 0 && at + 1 < args.Length ? int.Parse(args[at + 1], CultureInfo.InvariantCulture) : otherwise;
        }
    }
}
