// Stand-in of the game: an item in an inventory, with the members that the plug-in reads by name.
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using UnityEngine;

public struct Vector2i
{
    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}

public class ItemDrop
{
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public int m_worldLevel;
        public long m_crafterID;
        public string m_crafterName = string.Empty;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        public bool m_equipped;
        public Vector2i m_gridPos;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetTooltip()
        {
            return GetTooltip(this, m_quality, false);
        }

        /// <summary>
        /// The item's name and the weight of its stack.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting)
        {
            // Builds only the name and the stack weight and ignores qualityLevel and crafting; the
            // game's tooltip holds more than this.
            return Localization.instance.Localize(item.m_shared.m_name) + "\n" +
                string.Format(CultureInfo.InvariantCulture, "Weight: {0:0.0}", item.m_shared.m_weight * item.m_stack);
        }

        public class SharedData
        {
            public string m_name = string.Empty;
            public ItemType m_itemType;
            public float m_weight;
            public int m_maxStackSize = 1;
        }

        public enum ItemType
        {
            None,
            Material,
            Consumable,
            OneHandedWeapon,
            Bow,
            Ammo,
            Helmet,
            Chest,
            Tool,
            Trophie,
            Misc
        }
    }
}
