/*
 * Provides bilingual text helpers that pick Portuguese or English from the plugin's Language
 * setting, plus display labels for the craft filter, item category and sort enums.
 */
namespace OrdemDoArtesao
{
    internal static class ModText
    {
        internal const string Portuguese = "Português";
        internal const string English = "English";

        internal static bool IsEnglish
        {
            // English applies only when the plugin, its Language entry and an exact match to
            // English all hold. In every other case Portuguese is returned.
            get { return Plugin.Instance != null && Plugin.Instance.Language != null && Plugin.Instance.Language.Value == English; }
        }
        internal static string Get(string portuguese, string english) { return IsEnglish ? english : portuguese; }

        /// <summary>
        /// Any value not listed, such as an "all" filter, falls to the default label.
        /// </summary>
        internal static string Category(CraftCategoryFilter category)
        {
            switch (category)
            {
                case CraftCategoryFilter.Weapons: return Get("Armas", "Weapons");
                case CraftCategoryFilter.Armor: return Get("Armadura", "Armor");
                case CraftCategoryFilter.Tools: return Get("Ferramentas", "Tools");
                case CraftCategoryFilter.Food: return Get("Comida", "Food");
                case CraftCategoryFilter.Materials: return Get("Materiais", "Materials");
                case CraftCategoryFilter.Other: return Get("Outros", "Other");
                default: return Get("Todos", "All");
            }
        }
        /// <summary>
        /// Differs from the filter overload: the Portuguese armour label is plural and the food
        /// label includes consumables.
        /// </summary>
        internal static string Category(ItemCategory category)
        {
            switch (category)
            {
                case ItemCategory.Weapons: return Get("Armas", "Weapons");
                case ItemCategory.Armor: return Get("Armaduras", "Armor");
                case ItemCategory.Tools: return Get("Ferramentas", "Tools");
                case ItemCategory.Food: return Get("Comida/consumíveis", "Food/consumables");
                case ItemCategory.Materials: return Get("Materiais", "Materials");
                default: return Get("Outros", "Other");
            }
        }
        /// <summary>
        /// The name-sort labels are the same in both languages. Unlisted modes get the Default
        /// label.
        /// </summary>
        internal static string Sort(CraftSortMode mode)
        {
            switch (mode)
            {
                case CraftSortMode.NameAscending: return "A-Z";
                case CraftSortMode.NameDescending: return "Z-A";
                case CraftSortMode.Category: return Get("Categoria", "Category");
                case CraftSortMode.Weight: return Get("Peso", "Weight");
                default: return Get("Padrão", "Default");
            }
        }
    }
}
