using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welletec.Pilot.Bim.ParserCore;
using Xbim.Ifc4.Interfaces;

namespace Welletec.Pilot.Bim.ParserIfc.IfcStyling
{
    /// <summary>
    /// Colours of IFC products: the standard colour of a product type (used when the product has
    /// no style of its own), a surface style's colour, and their packed forms. Components run
    /// from 0 to 1; alpha 1 is opaque.
    /// </summary>
    public static class BimIfcColors
    {
        private static readonly Color DefaultColor = Create(0.98f, 0.92f, 0.74f, 1f);

        private static readonly Dictionary<string, Color> StandardColors = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase)
        {
            ["IFCWALL"] = DefaultColor,
            ["IFCWALLSTANDARDCASE"] = DefaultColor,
            ["IFCROOF"] = Create(0.28f, 0.24f, 0.55f, 1f),
            ["IFCBEAM"] = Create(0f, 0f, 0.55f, 1f),
            ["IFCCOLUMN"] = Create(0f, 0f, 0.55f, 1f),
            ["IFCSLAB"] = Create(0.47f, 0.53f, 0.60f, 1f),
            ["IFCWINDOW"] = Create(0.68f, 0.85f, 0.90f, 0.5f),
            ["IFCCURTAINWALL"] = Create(0.68f, 0.85f, 0.90f, 0.4f),
            ["IFCPLATE"] = Create(0.68f, 0.85f, 0.90f, 0.4f),
            ["IFCDOOR"] = Create(0.97f, 0.19f, 0f, 1f),
            ["IFCSPACE"] = Create(0.68f, 0.85f, 0.90f, 0.4f),
            ["IFCMEMBER"] = Create(0.34f, 0.34f, 0.34f, 1f),
            ["IFCDISTRIBUTIONELEMENT"] = Create(0f, 0f, 0.55f, 1f),
            ["IFCFURNISHINGELEMENT"] = Create(1f, 0f, 0f, 1f),
            ["IFCOPENINGELEMENT"] = Create(0.2f, 0.2f, 0.8f, 0.2f),
            ["IFCPROJECTIONELEMENT"] = Create(0.2f, 0.8f, 0.2f, 0.2f),
            ["IFCSITE"] = Create(0.75f, 0.8f, 0.65f, 1f),
            ["IFCRAILING"] = Create(0.34f, 0.34f, 0.34f, 1f),
            ["IFCSTAIR"] = DefaultColor,
            ["IFCCOVERING"] = Create(0.5f, 0.5f, 0.5f, 1f),
        };

        /// <summary>The colour of a product type by its express name (IFCWALL); other types take the default.</summary>
        public static Color GetStandardColor(string expressName)
        {
            return expressName != null && StandardColors.TryGetValue(expressName, out var color) ? color : DefaultColor;
        }

        /// <summary>
        /// The colour of a surface style: the surface colour of its shading (or rendering), the
        /// transparency giving alpha; a style without shading takes the default colour.
        /// </summary>
        public static Color ToMaterialColor(this IIfcSurfaceStyle style)
        {
            var shading = style?.Styles.OfType<IIfcSurfaceStyleShading>().FirstOrDefault();
            if (shading?.SurfaceColour == null)
            {
                return DefaultColor;
            }

            var transparency = shading.Transparency.HasValue ? (float)shading.Transparency.Value : 0f;
            return Create((float)shading.SurfaceColour.Red, (float)shading.SurfaceColour.Green, (float)shading.SurfaceColour.Blue, 1f - transparency);
        }

        /// <summary>RGBA with red in the high byte and alpha in the low byte, as the model database keeps mesh colours.</summary>
        public static uint ToUint(this Color color)
        {
            return (uint)ToByte(color._r) << 24 | (uint)ToByte(color._g) << 16 | (uint)ToByte(color._b) << 8 | ToByte(color._a);
        }

        /// <summary>#RRGGBB.</summary>
        public static string ToHex(this Color color)
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}", ToByte(color._r), ToByte(color._g), ToByte(color._b));
        }

        private static byte ToByte(float component) => (byte)Math.Round(Math.Clamp(component, 0f, 1f) * 255);

        private static Color Create(float r, float g, float b, float a) => new Color { _r = r, _g = g, _b = b, _a = a };
    }
}
