/*
 * Holds an immutable set of optional drawing settings, each fixed in the constructor. Two styles
 * are equal when all four settings match, with null matching null, and the hash follows the same
 * rule.
 */
using System;

namespace Welletec.Pilot.DataClasses.Markups
{
    /// <summary>
    /// Drawing style of a markup. Every value is optional; a missing one means the viewer's
    /// default.
    /// </summary>
    public sealed class MarkupStyle : IEquatable<MarkupStyle>
    {
        /// <summary>
        /// Every setting is null; one shared instance is enough because nothing can change after
        /// construction.
        /// </summary>
        public static readonly MarkupStyle Empty = new MarkupStyle();

        public MarkupStyle(int? colorRgb = null, float? strokeWidth = null, int? backgroundColorRgb = null,
            MarkupLineStyle? lineStyle = null)
        {
            ColorRgb = colorRgb;
            StrokeWidth = strokeWidth;
            BackgroundColorRgb = backgroundColorRgb;
            LineStyle = lineStyle;
        }

        public int? ColorRgb { get; }

        public float? StrokeWidth { get; }

        public int? BackgroundColorRgb { get; }

        public MarkupLineStyle? LineStyle { get; }

        public bool Equals(MarkupStyle other)
        {
            // The class defines no == operator, so this is a plain reference check for null.
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Nullable comparisons treat two nulls as equal, so Empty equals any new
            // MarkupStyle().
            return ColorRgb == other.ColorRgb
                   && Nullable.Equals(StrokeWidth, other.StrokeWidth)
                   && BackgroundColorRgb == other.BackgroundColorRgb
                   && LineStyle == other.LineStyle;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MarkupStyle);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null member hashes to 0, in step with the null-equals-null rule in Equals.
                var hashCode = ColorRgb.GetHashCode();
                hashCode = (hashCode * 397) ^ StrokeWidth.GetHashCode();
                hashCode = (hashCode * 397) ^ BackgroundColorRgb.GetHashCode();
                hashCode = (hashCode * 397) ^ LineStyle.GetHashCode();
                return hashCode;
            }
        }
    }
}
