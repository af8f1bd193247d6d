using System;
using System.Windows;
using LorveTix.Properties;

namespace LorveTix.Functions
{
    public static class ThemeManager
    {
        // The colour dictionary is the first merged dictionary of App.xaml; the styles
        // refer to its brushes through DynamicResource, so swapping it restyles the program.
        public static void ChangeTheme(int mode)
        {
            ResourceDictionary colours = new ResourceDictionary();
            if (mode == 1)
                colours.Source = new Uri("/SOLVEREX Panel;component/src/Themes/Dark.xaml", UriKind.Relative);
            else
                colours.Source = new Uri("/SOLVEREX Panel;component/src/Themes/Light.xaml", UriKind.Relative);
            Application.Current.Resources.MergedDictionaries[0] = colours;

            Settings.Default.DarkMode = mode;
            Settings.Default.Save();
        }
    }
}
