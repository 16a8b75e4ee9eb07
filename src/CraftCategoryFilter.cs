namespace OrdemDoArtesao
{
    /// <summary>
    /// Numbered 0 to n-1, so that the filter button can cycle and wrap. Each filter but All
    /// matches the ItemCategory of the same name.
    /// </summary>
    internal enum CraftCategoryFilter
    {
        All,
        Weapons,
        Armor,
        Tools,
        Food,
        Materials,
        Other
    }
}
