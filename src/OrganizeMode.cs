/*
 * Names the two organize orders that F6 and F7 request.
 */
namespace OrdemDoArtesao
{
    internal enum OrganizeMode
    {
        Alphabetical,
        Stacks
    }
}
