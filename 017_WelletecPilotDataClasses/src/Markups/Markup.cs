/*
 * Markup holds the id, page and style that every markup kind shares. ToCompact fills a
 * CompactMarkup with those fields, with the style split into colours, stroke width and line style,
 * and then hands the record to the subclass's ApplyGeometry to add its own shape data.
 * EncodePoints and DecodePoints turn point arrays into flat float arrays and back for that
 * geometry. ArrayUtils compares and hashes arrays item by item.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses.Markups
{
    /// <summary>
    /// Base of the immutable markup model. Each subclass writes its own geometry into the compact
    /// wire form; the base writes id, page and style.
    /// </summary>
    public abstract class Markup : IEquatable<Markup>
    {
        protected Markup(int id, int page, MarkupStyle style)
        {
            Id = id;
            Page = page;
            // A missing style becomes the empty one, so Style is never null.
            Style = style ?? MarkupStyle.Empty;
        }

        public int Id { get; }

        public int Page { get; }

        public MarkupStyle Style { get; }

        public virtual bool Equals(Markup other)
        {
            // The runtime types must match, so a rectangle and an ellipse with the same id, page
            // and style are never equal; overrides can add their geometry to this check.
            return other != null
                   && other.GetType() == GetType()
                   && Id == other.Id
                   && Page == other.Page
                   && Equals(Style, other.Style);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Markup);
        }

        public override int GetHashCode()
        {
            // Only Id and Page feed the hash, so markups that are equal always hash alike.
            // Example: Id 2, Page 3 gives 794 ^ 3 = 793.
            unchecked
            {
                return (Id * 397) ^ Page;
            }
        }

        public CompactMarkup ToCompact()
        {
            var dto = new CompactMarkup
            {
                Id = Id,
                Page = Page,
                ColorRgb = Style.ColorRgb,
                BackgroundRgb = Style.BackgroundColorRgb,
                StrokeWidth = Style.StrokeWidth,
                LineStyle = Style.LineStyle
            };
            // The geometry step runs last, on a record that already holds id, page and style.
            ApplyGeometry(dto);
            return dto;
        }

        protected abstract void ApplyGeometry(CompactMarkup dto);

        /// <summary>
        /// Points go out as one flat array of x, y pairs; NaN separators are kept as they are.
        /// </summary>
        protected static float[] EncodePoints(MarkupPoint[] points)
        {
            if (points == null)
                return Array.Empty<float>();

            // Example: the points (1, 2) and (3, 4) become [1, 2, 3, 4].
            var result = new float[points.Length * 2];
            for (var i = 0; i < points.Length; i++)
            {
                result[i * 2] = points[i].X;
                result[i * 2 + 1] = points[i].Y;
            }
            return result;
        }

        /// <summary>
        /// Reverse of EncodePoints; a trailing odd value is ignored.
        /// </summary>
        internal static MarkupPoint[] DecodePoints(float[] values)
        {
            if (values == null)
                return Array.Empty<MarkupPoint>();

            // Integer division drops a leftover value, so 5 floats give 2 points.
            var result = new MarkupPoint[values.Length / 2];
            for (var i = 0; i < result.Length; i++)
            {
                result[i] = new MarkupPoint(values[i * 2], values[i * 2 + 1]);
            }
            return result;
        }
    }

    internal static class ArrayUtils
    {
        public static bool Equals<T>(T[] first, T[] second)
        {
            // This also makes two null arrays equal, while a single null array is unequal to
            // anything else.
            if (ReferenceEquals(first, second))
                return true;
            if (first == null || second == null || first.Length != second.Length)
                return false;

            var comparer = EqualityComparer<T>.Default;
            for (var i = 0; i < first.Length; i++)
            {
                if (!comparer.Equals(first[i], second[i]))
                    return false;
            }
            return true;
        }

        public static int GetHashCode<T>(T[] array)
        {
            if (array == null)
                return 0;

            unchecked
            {
                var comparer = EqualityComparer<T>.Default;
                // Seeding the hash with the length lets arrays of different lengths hash apart
                // even when their items hash to 0.
                var hashCode = array.Length;
                foreach (var item in array)
                {
                    hashCode = (hashCode * 397) ^ comparer.GetHashCode(item);
                }
                return hashCode;
            }
        }
    }
}
