// Small working replacement for MaterialDesignThemes.Wpf, holding only what the add-in's theme code
// (GaldaRixUI) calls: a theme with a light or dark base, and the brushes it puts into a resource
// dictionary under the theme's keys.
using System.Windows;
using System.Windows.Media;
using MaterialDesignColors;

namespace MaterialDesignThemes.Wpf
{
    public enum BaseTheme { Inherit, Light, Dark }

    public class Theme
    {
        public Color Paper { get; set; }
        public Color Body { get; set; }
        public Color Divider { get; set; }
    }

    public static class ThemeExtensions
    {
        public static void SetBaseTheme(this Theme theme, BaseTheme baseTheme)
        {
            var dark = baseTheme == BaseTheme.Dark;
            theme.Paper = dark ? BaseThemeColors.DarkPaper : BaseThemeColors.LightPaper;
            theme.Body = dark ? BaseThemeColors.DarkBody : BaseThemeColors.LightBody;
            theme.Divider = dark ? BaseThemeColors.DarkDivider : BaseThemeColors.LightDivider;
        }
    }

    public static class ResourceDictionaryExtensions
    {
        /// <summary>Puts the theme's brushes into the dictionary, replacing those it had.</summary>
        public static void SetTheme(this ResourceDictionary resourceDictionary, Theme theme)
        {
            resourceDictionary["MaterialDesignPaper"] = new SolidColorBrush(theme.Paper);
            resourceDictionary["MaterialDesignBody"] = new SolidColorBrush(theme.Body);
            resourceDictionary["MaterialDesignDivider"] = new SolidColorBrush(theme.Divider);
        }
    }
}
