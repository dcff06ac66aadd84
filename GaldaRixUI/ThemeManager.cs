using System;
using System.Collections.Generic;
using System.Windows;
using MaterialDesignThemes.Wpf;

namespace GaldaRix.ThemeManager
{
    /// <summary>
    /// Keeps the add-in's one theme (dark at start, as FamilyBrowserVM.IsDarkMode starts true) and
    /// every resource dictionary given to it, so the pane and open windows switch together.
    /// </summary>
    public class ThemeManager
    {
        private static ThemeManager instance;
        private readonly Theme theme = new Theme();
        private readonly List<ResourceDictionary> resources = new List<ResourceDictionary>();

        private ThemeManager()
        {
            theme.SetBaseTheme(BaseTheme.Dark);
        }

        public static ThemeManager Instance => instance ?? (instance = new ThemeManager());

        /// <summary>Gives a view's resources the current theme and keeps them for later changes.</summary>
        public static void SetResource(ResourceDictionary resourceDictionary)
        {
            Instance.resources.Add(resourceDictionary);
            resourceDictionary.SetTheme(Instance.theme);
        }

        /// <summary>Applies the change, then the changed theme to every dictionary it was given.</summary>
        public static void ChangeTheme(Action<Theme> modify)
        {
            modify(Instance.theme);
            foreach (var resourceDictionary in Instance.resources)
                resourceDictionary.SetTheme(Instance.theme);
        }
    }
}
