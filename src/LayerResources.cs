/*
 * Supplies images and localized strings to the layer manager. Plain resources come from
 * ResourceManager lookups keyed by the class types. Themed images are read from .tif files packed
 * in the AcLayer assembly and chosen by the current palette theme.
 */
using System;
using System.Resources;
using System.Drawing;
using System.Drawing.Imaging;
using Autodesk.Windows;
using Autodesk.Windows.Themes;

namespace Autodesk.AutoCAD.LayerManager
{
    public class GlobalResources
    {
        public static object GetObject(string name)
        {
            return rm_.GetObject(name);
        }

        public static object GetThemedObject(string name, bool bThemed)
        {
            // Non-themed requests always get the light image; in a dark theme the name Foo gives
            // Foo_dark.tif.
            string suffix = bThemed && ThemeManager.PaletteSettings.CurrentTheme.IsDark ? "_dark" : "";
            return Autodesk.Windows.Forms.AdaptiveImage.Bitmap(new Uri(FormattableString.Invariant(
                $"pack://application:,,,/AcLayer;component/Resources/{name}{suffix}.tif")));
        }

        /// <summary>
        /// The index goes between name and suffix, so Foo with 2 in a dark theme gives
        /// Foo_2_dark.tif; Invariant keeps the number in plain digits whatever the culture.
        /// </summary>
        public static object GetThemedObject(string name, bool bThemed, int index)
        {
            string suffix = bThemed && ThemeManager.PaletteSettings.CurrentTheme.IsDark ? "_dark" : "";
            return Autodesk.Windows.Forms.AdaptiveImage.Bitmap(new Uri(FormattableString.Invariant(
                $"pack://application:,,,/AcLayer;component/Resources/{name}_{index}{suffix}.tif")));
        }

        private static ResourceManager rm_ = new ResourceManager(typeof(GlobalResources));
    }

    public class LocalResources
    {
        private static ResourceManager rm_;
        
        public static string GetString(string name)
        {
            // Created on the first lookup; a name with no matching resource returns null.
            if (rm_ == null)
                rm_ = new ResourceManager(typeof(LocalResources));

            return rm_.GetString(name);
        }
    }

}
