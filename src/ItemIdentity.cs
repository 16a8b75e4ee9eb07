/*
 * Derives per-item identity data (name token, internal ID, category and weight) by reflection, for
 * use in sorting, stack grouping and tooltips. Metadata is computed on first request for an item
 * object and kept in a ConditionalWeakTable. Entries disappear along with their item, and later
 * changes to the item are not reflected. IsItemData recognises item objects by walking their base
 * types and caches the answer per type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace OrdemDoArtesao
{
    internal static class ItemIdentity
    {
        /// <summary>
        /// Returns true when the type or any base type has the full name ItemDrop+ItemData, a
        /// nested type name. The lock is not held during the walk, so concurrent callers may
        /// compute the same entry.
        /// </summary>
        internal static bool IsItemData(object value)
        {
            Type type = value == null ? null : value.GetType();
            if (type == null) return false;
            lock (TypeCacheLock)
                if (ItemDataTypeCache.TryGetValue(type, out bool cached)) return cached;
            Type current = type;
            bool result = false;
            while (current != null)
            {
                if (string.Equals(current.FullName, "ItemDrop+ItemData", StringComparison.Ordinal))
                {
                    result = true;
                    break;
                }
                current = current.BaseType;
            }
            lock (TypeCacheLock) ItemDataTypeCache[type] = result;
            return result;
        }
        private sealed class ItemMetadata
        {
            internal string NameToken;
            internal string InternalId;
            internal ItemCategory Category;
            internal float Weight;
            /// <summary>
            /// Returned for a null item: empty strings, the Other category and zero weight.
            /// </summary>
            internal static readonly ItemMetadata Empty = new ItemMetadata { NameToken = string.Empty, InternalId = string.Empty, Category = ItemCategory.Other };
        }
        private static readonly object TypeCacheLock = new object();
        private static readonly Dictionary<Type, bool> ItemDataTypeCache = new Dictionary<Type, bool>();
        private static readonly ConditionalWeakTable<object, ItemMetadata> MetadataCache = new ConditionalWeakTable<object, ItemMetadata>();
        internal static string GetNameToken(object item) => GetMetadata(item).NameToken;
        internal static string GetDisplayName(object item) => LocalizedText.FromToken(GetNameToken(item));
        internal static string GetInternalId(object item) => item == null ? string.Empty : GetMetadata(item).InternalId;
        internal static ItemCategory GetCategory(object item) => GetMetadata(item).Category;
        internal static string GetCategoryLabel(ItemCategory category) => ModText.Category(category);
        internal static float GetWeight(object item) => GetMetadata(item).Weight;
        internal static string GetTooltipLine(object item)
        {
            ItemMetadata metadata = GetMetadata(item);
            // Wrapped in grey rich-text colour at 80% size. The result is empty when there is no
            // internal ID.
            return string.IsNullOrEmpty(metadata.InternalId) ? string.Empty : "<color=#8F9AA3><size=80%>" + ModText.Get("ID interno: ", "Internal ID: ") + metadata.InternalId + "</size></color>";
        }

        private static ItemMetadata GetMetadata(object item)
        {
            return item == null ? ItemMetadata.Empty : MetadataCache.GetValue(item, CreateMetadata);
        }

        /// <summary>
        /// The ID comes from the drop prefab's GameObject name, or else from the prefab's name
        /// member, with "(Clone)" stripped, so "Wood(Clone)" becomes "Wood". With no prefab name,
        /// the name token minus a leading '$' is used, or the item's type name when the token is
        /// empty.
        /// </summary>
        private static ItemMetadata CreateMetadata(object item)
        {
            object shared = ReflectionTools.Get(item, "m_shared");
            string name = ReflectionTools.Get(shared, "m_name") as string ?? string.Empty;
            object prefab = ReflectionTools.Get(item, "m_dropPrefab");
            GameObject gameObject = ReflectionTools.AsGameObject(prefab);
            string id = gameObject == null ? null : gameObject.name;
            if (string.IsNullOrEmpty(id) && prefab != null) id = ReflectionTools.Get(prefab, "name") as string;
            if (!string.IsNullOrEmpty(id)) id = id.Replace("(Clone)", string.Empty).Trim();
            else id = string.IsNullOrEmpty(name) ? item.GetType().Name : name.TrimStart('$');
            // m_itemType is read as text via ToString, so enum member names feed ParseCategory.
            string type = ReflectionTools.Get(shared, "m_itemType")?.ToString() ?? string.Empty;
            return new ItemMetadata
            {
                NameToken = name,
                InternalId = id,
                Category = ParseCategory(type),
                Weight = ReflectionTools.GetFloat(shared, "m_weight", 0f)
            };
        }

        private static ItemCategory ParseCategory(string type)
        {
            // Any unlisted or empty type name maps to Other.
            switch (type)
            {
                case "OneHandedWeapon": case "TwoHandedWeapon": case "TwoHandedWeaponLeft": case "Bow": case "Ammo": case "AmmoNonEquipable": case "Torch": case "Attach_Atgeir": return ItemCategory.Weapons;
                case "Legs": case "Chest": case "Hands": case "Shield": case "Helmet": case "Shoulder": case "Utility": return ItemCategory.Armor;
                case "Tool": case "FishingRod": return ItemCategory.Tools;
                case "Fish": case "Consumable": return ItemCategory.Food;
                case "Customization": case "Material": case "Trophie": return ItemCategory.Materials;
                default: return ItemCategory.Other;
            }
        }
    }
}
