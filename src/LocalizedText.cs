namespace OrdemDoArtesao
{
    internal static class LocalizedText
    {
        /// <summary>
        /// The game's text for a name token such as "$item_wood". Without the game's Localization
        /// instance, or with no text from it, the token less its '$'.
        /// </summary>
        internal static string FromToken(string token)
        {
            if (string.IsNullOrEmpty(token)) return string.Empty;
            object localization = ReflectionTools.GetStatic(ReflectionTools.FindType("Localization"), "instance");
            string text = ReflectionTools.Invoke(localization, "Localize", token) as string;
            return string.IsNullOrEmpty(text) ? token.TrimStart('$') : text;
        }
    }
}
