// Stand-in for the outside WPF.Themes library, which no package registry serves. It holds only
// what the program calls: GetThemes, the theme names that the About and IP Scanner combo boxes
// list. Nothing in the program applies a theme, so this stand-in applies none.
namespace WPF.Themes
{
    public static class ThemeManager
    {
        /// <summary>
        /// The names of WPF's own themes.
        /// </summary>
        public static string[] GetThemes()
        {
            return new[] { "Aero", "Aero2", "AeroLite", "Classic", "Fluent", "Luna", "Royale" };
        }
    }
}
