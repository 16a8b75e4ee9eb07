using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OrdemDoArtesao
{
    internal static class RecipeListAdapter
    {
        private sealed class Entry
        {
            internal object Recipe;
            internal string DisplayName;
            internal ItemCategory Category;
            internal float Weight;
        }

        /// <summary>
        /// Works on the recipe list that the game has just built. Keeps the entries whose item
        /// passes the category filter and whose display name or internal ID contains the trimmed
        /// query (ignoring case), orders them by the sort (Default keeps the game's order; ties
        /// go by name, then the game's order), and lays them out again as the game does: entry i at
        /// (0, -i x m_recipeListSpace). The others leave the list and their elements are destroyed.
        /// </summary>
        internal static void Apply(object gui, CraftSortMode sort, CraftCategoryFilter category, string query)
        {
            IList recipes = ReflectionTools.AsList(ReflectionTools.Get(gui, "m_availableRecipes"));
            if (recipes == null) return;
            string needle = (query ?? string.Empty).Trim();
            List<Entry> kept = new List<Entry>(recipes.Count);
            foreach (object recipe in recipes)
            {
                object item = ReflectionTools.Get(recipe, "ItemData");
                Entry entry = new Entry
                {
                    Recipe = recipe,
                    DisplayName = ItemIdentity.GetDisplayName(item),
                    Category = ItemIdentity.GetCategory(item),
                    Weight = ItemIdentity.GetWeight(item)
                };
                bool inCategory = category == CraftCategoryFilter.All || entry.Category.ToString() == category.ToString();
                if (inCategory && (Contains(entry.DisplayName, needle) || Contains(ItemIdentity.GetInternalId(item), needle))) kept.Add(entry);
                else
                {
                    GameObject element = ReflectionTools.AsGameObject(ReflectionTools.Get(recipe, "InterfaceElement"));
                    if (element != null) UnityEngine.Object.Destroy(element);
                }
            }

            float space = ReflectionTools.GetFloat(gui, "m_recipeListSpace", 0f);
            recipes.Clear();
            foreach (Entry entry in Order(kept, sort))
            {
                RectTransform element = ReflectionTools.AsRectTransform(ReflectionTools.Get(entry.Recipe, "InterfaceElement"));
                if (element != null) element.anchoredPosition = new Vector2(0f, -recipes.Count * space);
                recipes.Add(entry.Recipe);
            }
        }

        private static IEnumerable<Entry> Order(List<Entry> entries, CraftSortMode sort)
        {
            // OrderBy is stable, so equal entries keep the game's order.
            switch (sort)
            {
                case CraftSortMode.NameAscending: return entries.OrderBy(entry => entry.DisplayName, InventoryOrganizer.DisplayNameComparer);
                case CraftSortMode.NameDescending: return entries.OrderByDescending(entry => entry.DisplayName, InventoryOrganizer.DisplayNameComparer);
                case CraftSortMode.Category: return entries.OrderBy(entry => entry.Category).ThenBy(entry => entry.DisplayName, InventoryOrganizer.DisplayNameComparer);
                case CraftSortMode.Weight: return entries.OrderBy(entry => entry.Weight).ThenBy(entry => entry.DisplayName, InventoryOrganizer.DisplayNameComparer);
                default: return entries;
            }
        }

        private static bool Contains(string value, string needle) => value.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
