/*
 * String constants for graphic layer elements: two name prefixes plus the xaml and bitmap strings.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public class GraphicLayerElementConstants
    {
        public const string GRAPHIC_LAYER_ELEMENT = "PILOT_GRAPHIC_LAYER_ELEMENT_";
        public const string GRAPHIC_LAYER_ELEMENT_CONTENT = "PILOT_CONTENT_GRAPHIC_LAYER_ELEMENT_";
        public const string XAML = "xaml";
        public const string BITMAP = "bitmap";
        /// <summary>
        /// A static field rather than a const, so it can be reassigned at run time.
        /// </summary>
        public static string Version = "2";
    }
}
