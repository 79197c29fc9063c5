/*
 * Keeps the plugin's fixed UI colors both as hex strings and as WPF brushes that BrushConverter
 * builds from those strings once, when the class is first used. Reassigning a string later leaves
 * its brush unchanged.
 */
using System.Windows.Media;

namespace MilestonePlugin
{
    class ColorPallete
    {
        public static string mainColorString = "#333";
        public static string mainColorLightString = "#515151";
        public static string mainColorSuperLightString = "#d1d1d1";
        public static string grayColorString = "#303131";
        public static string redColorString = "#ba0a0e";
        public static string backgroundColorString = "#fff";

        /// <summary>
        /// The brushes are not frozen, so a change to one brush shows everywhere that brush is
        /// used.
        /// </summary>
        public static SolidColorBrush mainColorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(mainColorString);
        public static SolidColorBrush mainColorLightBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(mainColorLightString);
        public static SolidColorBrush mainColorSuperLightBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(mainColorSuperLightString);
        public static SolidColorBrush grayColorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(grayColorString);
        public static SolidColorBrush redColorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(redColorString);
        public static SolidColorBrush backgroundColorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(backgroundColorString);
    }
}
