// The host's part, as the game and its plug-in loader would play it: starts the game's stand-in
// with a local player and a chest, loads the plug-in as the loader does (a GameObject gets the
// Plugin component), runs frames and carries out one player's actions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace OrdemDoArtesao.Example
{
    public sealed class Host
    {
        /// <summary>
        /// The item kinds: id, name token, its text, item type, weight, max stack.
        /// </summary>
        private static readonly string[] ItemKinds =
        {
            "Wood|$item_wood|Madeira|Material|2|50",
            "Stone|$item_stone|Pedra|Material|2|50",
            "Resin|$item_resin|Resina|Material|0.3|50",
            "Berries|$item_berries|Amoras|Consumable|0.1|50",
            "Bread|$item_bread|Pão|Consumable|0.5|10",
            "Club|$item_club|Clava|OneHandedWeapon|2|1",
            "Bow|$item_bow|Arco|Bow|1|1",
            "Arrow|$item_arrow|Flecha|Ammo|0.1|100",
            "Helmet|$item_helmet|Elmo|Helmet|1|1",
            "Tunic|$item_tunic|Túnica|Chest|5|1",
            "Hammer|$item_hammer|Martelo|Tool|2|1",
            "Pickaxe|$item_pickaxe|Picareta|Tool|3|1",
            "Trophy|$item_trophy|Troféu|Trophie|2|20",
            "Coins|$item_coins|Moedas|Misc|0|999"
        };

        private readonly Dictionary<string, string[]> _kinds = ItemKinds.Select(row => row.Split('|')).ToDictionary(row => row[0], StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
        private float _time;

        /// <summary>
        /// A new scene: the game's texts, a player who knows a recipe for each item kind, a chest,
        /// the inventory screen, then the plug-in. Rows past four are special slots.
        /// </summary>
        public Host(int playerRows = 4)
        {
            HostFrame.Clear();
            Localization.instance = new Localization(_kinds.Values.ToDictionary(row => row[1], row => row[2]));
            Player = Player.m_localPlayer = new Player(playerRows);
            foreach (string id in _kinds.Keys) Player.m_knownRecipes.Add(new Recipe { m_item = NewItem(id, 1) });
            Gui = new GameObject("InventoryGui", typeof(RectTransform)).AddComponent<InventoryGui>();
            Type pluginType = Assembly.Load("OrdemDoArtesao").GetTypes().First(type => type.IsDefined(typeof(BepInPlugin), false));
            Plugin = (BaseUnityPlugin)new GameObject("BepInEx_Manager").AddComponent(pluginType);
            Frame();
        }

        public Player Player { get; }
        public Container Chest { get; } = new Container();
        public InventoryGui Gui { get; }
        public BaseUnityPlugin Plugin { get; }
        public TMP_InputField SearchField => Gui.GetComponentsInChildren<TMP_InputField>().FirstOrDefault();

        public void Frame()
        {
            _time += 0.05f;
            Time.unscaledTime = _time;
            HostFrame.Run();
        }

        /// <summary>
        /// Puts a new stack in the slot, or in the first free slot row by row.
        /// </summary>
        public ItemDrop.ItemData Give(Inventory inventory, string id, int amount, int x = -1, int y = -1)
        {
            ItemDrop.ItemData item = NewItem(id, amount);
            Vector2i slot = new Vector2i(x, y);
            for (int index = 0; x < 0 && index < inventory.GetWidth() * inventory.GetHeight(); index++)
                if (ItemAt(inventory, index % inventory.GetWidth(), index / inventory.GetWidth()) == null)
                {
                    slot = new Vector2i(index % inventory.GetWidth(), index / inventory.GetWidth());
                    break;
                }
            if (slot.x < 0 || ItemAt(inventory, slot.x, slot.y) != null) throw new ArgumentException("no free slot for " + id);
            item.m_gridPos = slot;
            inventory.m_inventory.Add(item);
            return item;
        }

        public ItemDrop.ItemData ItemAt(Inventory inventory, int x, int y)
        {
            return inventory.m_inventory.FirstOrDefault(item => item.m_gridPos.x == x && item.m_gridPos.y == y);
        }

        public void Open(bool withChest, bool owned = true)
        {
            Chest.m_owned = owned;
            Gui.Show(withChest ? Chest : null);
            Frame();
        }

        public void Close()
        {
            Gui.Hide();
            Frame();
        }

        /// <summary>
        /// F6, F7 or Alt+L for one frame.
        /// </summary>
        public void Press(string keys)
        {
            string[] parts = keys.Split('+');
            foreach (string held in parts.Take(parts.Length - 1)) Input.KeysHeld.Add(held.Equals("Alt", StringComparison.OrdinalIgnoreCase) ? KeyCode.LeftAlt : Parse(held));
            Input.KeysDown.Add(Parse(parts.Last()));
            Frame();
            Input.KeysHeld.Clear();
        }

        public void Click(string buttonName)
        {
            Button button = Gui.GetComponentsInChildren<Button>().FirstOrDefault(found => found.name == "OrdemDoArtesao." + buttonName);
            if (button == null) throw new ArgumentException("no button " + buttonName);
            button.onClick.Invoke();
            Frame();
        }

        /// <summary>
        /// Types into the recipe search field, then pauses long enough for the search to run.
        /// </summary>
        public void Type(string text)
        {
            SearchField.ActivateInputField();
            SearchField.text = text;
            Pause(0.25f);
            SearchField.DeactivateInputField();
        }

        public void Pause(float seconds)
        {
            for (float end = _time + seconds; _time < end;) Frame();
        }

        public void Hover(int x, int y)
        {
            Gui.m_playerGrid.m_hoveredSlot = x < 0 ? (Vector2i?)null : new Vector2i(x, y);
        }

        public void Set(string setting, string value)
        {
            ((ConfigEntryBase)Plugin.GetType().GetField(setting, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Plugin)).SetSerializedValue(value);
            Frame();
        }

        /// <summary>
        /// Each item as "(x,y) id xstack", row by row.
        /// </summary>
        public static string Grid(Inventory inventory)
        {
            return string.Join(", ", inventory.m_inventory.OrderBy(item => item.m_gridPos.y).ThenBy(item => item.m_gridPos.x)
                .Select(item => string.Format("({0},{1}) {2} x{3}", item.m_gridPos.x, item.m_gridPos.y, item.m_dropPrefab.name, item.m_stack)));
        }

        /// <summary>
        /// The recipe list's names from top to bottom, as the screen places them.
        /// </summary>
        public string Recipes()
        {
            return string.Join(", ", Gui.m_availableRecipes.Select(entry => (RectTransform)entry.InterfaceElement.transform)
                .OrderByDescending(rect => rect.anchoredPosition.y).Select(rect => rect.GetComponentInChildren<TMP_Text>().text));
        }

        /// <summary>
        /// The plug-in's buttons as "name: label".
        /// </summary>
        public string Labels()
        {
            return string.Join(", ", Gui.GetComponentsInChildren<Button>().Where(button => button.name.StartsWith("OrdemDoArtesao."))
                .Select(button => button.name.Substring(15) + ": " + button.GetComponentInChildren<TMP_Text>().text));
        }

        private ItemDrop.ItemData NewItem(string id, int amount)
        {
            string[] kind = _kinds[id];
            if (!_prefabs.ContainsKey(kind[0])) _prefabs[kind[0]] = new GameObject(kind[0]);
            ItemDrop.ItemData item = new ItemDrop.ItemData { m_dropPrefab = _prefabs[kind[0]], m_stack = amount };
            item.m_shared.m_name = kind[1];
            item.m_shared.m_itemType = (ItemDrop.ItemData.ItemType)Enum.Parse(typeof(ItemDrop.ItemData.ItemType), kind[3]);
            item.m_shared.m_weight = float.Parse(kind[4], CultureInfo.InvariantCulture);
            item.m_shared.m_maxStackSize = int.Parse(kind[5], CultureInfo.InvariantCulture);
            return item;
        }

        private static KeyCode Parse(string key) => (KeyCode)Enum.Parse(typeof(KeyCode), key, true);
    }
}
