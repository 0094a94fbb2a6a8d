/*
 * Reads a barcode configuration element's attributes into a Barcode settings object, using a
 * default for each absent attribute. Offsets and height go through WPF's LengthConverter, so they
 * accept unit suffixes, and are stored as invariant-culture strings. The remaining attributes are
 * parsed or copied as raw text.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    public static class BarcodeExtensions
    {
        /// <summary>
        /// A shared converter turns length strings with units such as px, in, cm or pt into
        /// device-independent pixels.
        /// </summary>
        private static readonly LengthConverter lengthConverter = new LengthConverter();
        public static Barcode ToBarCode(this XElement barCodeConfiguration)
        {
            var attr = barCodeConfiguration.Attribute(XName.Get("OffsetX"));

            var offsetX = "0";
            if (attr != null)
                offsetX = ((double?) lengthConverter.ConvertFromInvariantString(attr.Value))?.ToString(CultureInfo.InvariantCulture) ?? offsetX;

            attr = barCodeConfiguration.Attribute(XName.Get("OffsetY"));

            var offsetY = "0";
            if (attr != null)
                offsetY = ((double?)lengthConverter.ConvertFromInvariantString(attr.Value))?.ToString(CultureInfo.InvariantCulture) ?? offsetY;

            attr = barCodeConfiguration.Attribute(XName.Get("Height"));
            var height = "37.8";
            if (attr != null)
                height = ((double?)lengthConverter.ConvertFromInvariantString(attr.Value))?.ToString(CultureInfo.InvariantCulture) ?? height;

            attr = barCodeConfiguration.Attribute(XName.Get("Scale"));
            // Scale is kept as raw attribute text, with no conversion or validation.
            var scale = attr == null ? "0.8" : attr.Value;

            attr = barCodeConfiguration.Attribute(XName.Get("TextOnly"));
            // bool.Parse throws on anything other than true or false (case-insensitive).
            var textOnly = attr != null && bool.Parse(attr.Value);

            attr = barCodeConfiguration.Attribute(XName.Get("ShowText"));
            // Text is shown by default and is forced on whenever TextOnly is true, regardless of
            // ShowText.
            var showText = attr == null || bool.Parse(attr.Value) || textOnly;

            attr = barCodeConfiguration.Attribute(XName.Get("HorizontalAlignment"));
            var horizontalAlignment = HorizontalAlignment.Left;
            
            if (attr != null)
            {
                // Parsing is case-insensitive. A failed TryParse yields the enum default, which is
                // Left here and Top below.
                Enum.TryParse(attr.Value,true,out horizontalAlignment);
            }

            attr = barCodeConfiguration.Attribute(XName.Get("VerticalAlignment"));
            var verticalAlignment = VerticalAlignment.Top;
            if (attr != null)
            {
                Enum.TryParse(attr.Value, true, out verticalAlignment);
            }

            attr = barCodeConfiguration.Attribute(XName.Get("Angle"));
           var angle = 0d;
            if (attr != null)
            {
                // Angle must be an invariant-culture number, or Double.Parse throws.
                angle = Double.Parse(attr.Value, CultureInfo.InvariantCulture);
            }

            attr = barCodeConfiguration.Attribute(XName.Get("Floating"));
            // The explicit XAttribute conversion accepts XML booleans such as "true" or "1". A
            // missing attribute gives null, which becomes false.
            var floating = (bool?)attr ?? false;

            attr = barCodeConfiguration.Attribute(XName.Get("PageRange"));
            var pageRange = attr == null ? "1" : attr.Value;

            return new Barcode
            {
                Angle = angle,
                VerticalAlignment = verticalAlignment, 
                HorizontalAlignment = horizontalAlignment,
                ShowText = showText, 
                TextOnly = textOnly,
                Scale = scale,
                Height = height, 
                OffsetX = offsetX, 
                OffsetY = offsetY, 
                IsFloating = floating,
                PageRange = pageRange
            };
        }

    }
}
