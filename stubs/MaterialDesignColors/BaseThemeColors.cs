// Small working replacement for MaterialDesignColors: the colours of the light and the dark base
// theme that the theme replacement (MaterialDesignThemes.Wpf in stubs/) applies.
using System.Windows.Media;

namespace MaterialDesignColors
{
    public static class BaseThemeColors
    {
        public static Color LightPaper { get; } = Color.FromRgb(0xFA, 0xFA, 0xFA);
        public static Color LightBody { get; } = Color.FromArgb(0xDD, 0x00, 0x00, 0x00);
        public static Color LightDivider { get; } = Color.FromArgb(0x1F, 0x00, 0x00, 0x00);
        public static Color DarkPaper { get; } = Color.FromRgb(0x30, 0x30, 0x30);
        public static Color DarkBody { get; } = Color.FromArgb(0xDD, 0xFF, 0xFF, 0xFF);
        public static Color DarkDivider { get; } = Color.FromArgb(0x1F, 0xFF, 0xFF, 0xFF);
    }
}
