using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DriverDock.Core
{
    // WPF's default styles read SystemColors' brush keys as dynamic resources: Dark overrides them in the
    // application's resources, and gives the controls whose styles set fixed light colours a dark style.
    // Light removes both, so the system's colours come back.
    public static class ThemeManager
    {
        private static readonly object[] Keys =
        {
            SystemColors.WindowBrushKey, SystemColors.WindowTextBrushKey,
            SystemColors.ControlBrushKey, SystemColors.ControlTextBrushKey,
            SystemColors.HighlightBrushKey, SystemColors.HighlightTextBrushKey,
            SystemColors.GrayTextBrushKey
        };
        /// <summary>
        /// Same order as Keys: DarkColors[i] is the brush for Keys[i].
        /// </summary>
        private static readonly string[] DarkColors = { "#1E1E1E", "#F0F0F0", "#2D2D30", "#F0F0F0", "#3A6EA5", "#FFFFFF", "#9D9D9D" };
        /// <summary>
        /// Styles keyed by type act as implicit styles for every control of that type.
        /// </summary>
        private static readonly Type[] Styled = { typeof(Button), typeof(ComboBox), typeof(TabControl), typeof(TabItem) };

        public static void Apply(string theme)
        {
            ResourceDictionary resources = Application.Current.Resources;
            // Any theme name other than "Dark" is treated as Light.
            bool dark = theme == "Dark";
            for (int i = 0; i < Keys.Length; i++)
            {
                // Assigning replaces an earlier brush, so Apply can run repeatedly.
                if (dark) resources[Keys[i]] = Brush(DarkColors[i]);
                else resources.Remove(Keys[i]);
            }
            foreach (Type type in Styled)
            {
                // Removing an absent key does nothing, so Light can be applied at any time.
                if (!dark) { resources.Remove(type); continue; }
                var style = new Style(type);
                style.Setters.Add(new Setter(Control.BackgroundProperty, Brush("#2D2D30")));
                style.Setters.Add(new Setter(Control.ForegroundProperty, Brush("#F0F0F0")));
                resources[type] = style;
            }
        }

        private static SolidColorBrush Brush(string color)
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
        }
    }
}
