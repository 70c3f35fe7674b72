/*
 * Stand-in for the game's items and the screens that show and make them, with the game's own
 * names: items with their shared data and custom data, the inventory grid, the tooltip, the
 * crafting bench, localization and the console. Plain fields and the few working methods the mod's
 * jobs rest on; not the game. Methods the mod patches are kept from inlining, so the patches fire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public struct Vector2i
{
    public int x, y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}

public class Skills
{
    public enum SkillType
    {
        None, Swords, Knives, Clubs, Polearms, Spears, Axes, Bows, Crossbows, ElementalMagic, BloodMagic, Unarmed, Pickaxes,
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    /// <summary>The name, a [quality] mark above quality 1, and the pickup prompt.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        string mark = m_itemData.m_quality > 1 ? "[" + m_itemData.m_quality + "]" : "";
        return Localization.instance.Localize(m_itemData.m_shared.m_name) + mark + "\n[E] Pick up";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverName() => Localization.instance.Localize(m_itemData.m_shared.m_name);

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_quality = 1;
        public string m_crafterName = "";
        public long m_crafterID;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        public Vector2i m_gridPos;
        /// <summary>The prefab the item was made from; its name does not depend on the language.</summary>
        public GameObject m_dropPrefab;

        public HitData.DamageTypes GetDamage() => m_shared.m_damages;

        /// <summary>The tooltip's text: description, quality and crafter.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1, bool showAll = false)
        {
            string text = Localization.instance.Localize(item.m_shared.m_description) + "\nQuality: " + qualityLevel;
            return crafting || item.m_crafterName.Length == 0 ? text : text + "\nCrafted by: " + item.m_crafterName;
        }

        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Material;
            public int m_maxStackSize = 1;
            public Skills.SkillType m_skillType = Skills.SkillType.None;
            public HitData.DamageTypes m_damages;
        }

        public enum ItemType
        {
            None, Material, OneHandedWeapon, Bow, Shield, Torch, TwoHandedWeapon, TwoHandedWeaponLeft,
        }
    }
}

/// <summary>Items on a grid of squares, at most one item a square.</summary>
public class Inventory
{
    public int m_width = 8;
    public int m_height = 4;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.FirstOrDefault(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    /// <summary>Puts the item on the first free square, row by row; false when the grid is full.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return AddItem(item, x, y);
        return false;
    }

    public bool AddItem(ItemDrop.ItemData item, int x, int y)
    {
        if (GetItemAt(x, y) != null) return false;
        item.m_gridPos = new Vector2i(x, y);
        m_inventory.Add(item);
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);
}

public class UITooltip : MonoBehaviour
{
    public string m_topic = "";
    public string m_text = "";

    public void Set(string topic, string text, RectTransform anchor = null, Vector2 offset = default)
    {
        m_topic = topic;
        m_text = text;
    }
}

public class InventoryGrid : MonoBehaviour
{
    private RectTransform m_tooltipAnchor = new RectTransform();

    /// <summary>Fills the tooltip of an item under the pointer: its name over its tooltip text.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateItemTooltip(ItemDrop.ItemData item, UITooltip tooltip)
    {
        tooltip.Set(Localization.instance.Localize(item.m_shared.m_name),
            ItemDrop.ItemData.GetTooltip(item, item.m_quality, false, 0f), m_tooltipAnchor);
    }
}

public class InventoryGui : MonoBehaviour
{
    /// <summary>The item the bench makes, as a prefab.</summary>
    public ItemDrop m_craftItem;
    /// <summary>Set when the bench upgrades an item instead of making a new one.</summary>
    public ItemDrop.ItemData m_craftUpgradeItem;

    /// <summary>Makes a new item with the player as crafter; an upgrade removes the old item and
    /// puts a new one of quality + 1 on its square.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoCrafting(Player player)
    {
        ItemDrop.ItemData old = m_craftUpgradeItem;
        var made = new ItemDrop.ItemData
        {
            m_shared = old != null ? old.m_shared : m_craftItem.m_itemData.m_shared,
            m_dropPrefab = old != null ? old.m_dropPrefab : m_craftItem.gameObject,
            m_quality = old != null ? old.m_quality + 1 : 1,
            m_crafterID = player.GetPlayerID(),
            m_crafterName = player.GetPlayerName(),
        };
        Inventory inventory = player.GetInventory();
        if (old == null)
        {
            inventory.AddItem(made);
            return;
        }
        inventory.RemoveItem(old);
        inventory.AddItem(made, old.m_gridPos.x, old.m_gridPos.y);
    }
}

/// <summary>Replaces $tokens in a text by the words of the player's language.</summary>
public class Localization
{
    public static Localization instance { get; } = new Localization();
    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public void AddWord(string key, string text) => m_translations[key] = text;

    /// <summary>A token with no word stays as it is.</summary>
    public string Localize(string text) =>
        Regex.Replace(text ?? "", @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
}

/// <summary>The in-game console: its registered commands, and the lines it shows.</summary>
public class Terminal : MonoBehaviour
{
    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();
    public readonly List<string> m_chatBuffer = new List<string>();

    public delegate void ConsoleEvent(ConsoleEventArgs args);

    private void Awake()
    {
        InitTerminal();
    }

    /// <summary>Registers the console's commands; the game's own are not stood in for.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void InitTerminal()
    {
    }

    /// <summary>Shows one line on the console.</summary>
    public void AddString(string text)
    {
        m_chatBuffer.Add(text);
        Console.WriteLine("[console] " + text);
    }

    /// <summary>Runs a typed line through the command its first word names.</summary>
    public void TryRunCommand(string text)
    {
        string[] words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        if (commands.TryGetValue(words[0].ToLowerInvariant(), out ConsoleCommand command))
            command.RunAction(new ConsoleEventArgs { Args = words, FullLine = text, Context = this });
        else
            AddString("Unknown command: " + words[0]);
    }

    public class ConsoleEventArgs
    {
        public string[] Args;
        public string FullLine;
        public Terminal Context;
    }

    public class ConsoleCommand
    {
        public readonly string Command;
        public readonly string Description;
        public readonly bool IsCheat;
        private readonly ConsoleEvent m_action;

        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false)
        {
            Command = command;
            Description = description;
            IsCheat = isCheat;
            m_action = action;
            commands[command.ToLowerInvariant()] = this;
        }

        public void RunAction(ConsoleEventArgs args) => m_action(args);
    }
}
