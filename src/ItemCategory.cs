namespace OrdemDoArtesao
{
    /// <summary>
    /// Sorting by stacks orders the categories as declared here.
    /// </summary>
    internal enum ItemCategory
    {
        Weapons,
        Armor,
        Tools,
        Food,
        Materials,
        Other
    }
}
