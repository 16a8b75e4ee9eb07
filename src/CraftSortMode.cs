namespace OrdemDoArtesao
{
    /// <summary>
    /// Numbered 0 to n-1, so that the sort button can cycle and wrap.
    /// </summary>
    internal enum CraftSortMode
    {
        Default,
        NameAscending,
        NameDescending,
        Category,
        Weight
    }
}
