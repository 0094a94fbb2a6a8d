/*
 * Reads and writes a sticky note's FixedTextRange: semicolon-separated ranges of comma-separated
 * numbers. Ranges map to consecutive pages, and the first range becomes a quad-point array.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public static class TextStickyNoteDataExtensions
    {
        /// <summary>
        /// Assigns ranges to pages counting up from pageNumber: "a;b" with 3 gives {3: a, 4: b},
        /// and an empty string gives an empty dictionary.
        /// </summary>
        public static Dictionary<int, string> GetFixedTextRange(this TextStickyNoteData data, int pageNumber)
        {
            var result = new Dictionary<int, string>();
            if (string.IsNullOrEmpty(data.FixedTextRange))
                return result;

            foreach (var range in GetRanges(data.FixedTextRange))
            {
                result[pageNumber] = range;
                pageNumber++;
            }

            return result;
        }

        public static float[] GetQuadPoints(this TextStickyNoteData data, float pageHeight)
        {
            if (string.IsNullOrEmpty(data.FixedTextRange))
                return Array.Empty<float>();

            // Only the first range feeds the quad points.
            var textRange = GetRanges(data.FixedTextRange).FirstOrDefault();
            if (textRange == null)
                return Array.Empty<float>();

            List<float> points = new List<float>();
            int count = 0;
            foreach (var rangeString in textRange.Split(','))
            {
                // Unparsable entries are skipped without advancing count, which shifts the x/y
                // pairing.
                if (float.TryParse(rangeString, NumberStyles.Number, CultureInfo.InvariantCulture, out float val))
                {
                    count++;
                    // Every second number is a y, flipped against pageHeight and followed by two
                    // zeros: "10,20" with height 100 gives DpiToSText(10), DpiToSText(80), 0, 0.
                    if (count % 2 == 0)
                    {
                        points.Add(Standard.DpiHelper.DpiToSText(pageHeight - val));
                        points.Add(0);
                        points.Add(0);
                        count = 0;
                    }
                    else
                    {
                        points.Add(Standard.DpiHelper.DpiToSText(val));
                    }
                }
            }
            return points.ToArray();
        }

        public static void SetFixedTextRange(this TextStickyNoteData data, IEnumerable<string> fixedTextRange)
        {
            data.FixedTextRange = string.Join(";", fixedTextRange);
        }

        static string[] GetRanges(string fixedTextRange)
        {
            return fixedTextRange.Split(';');
        }

    }
}
