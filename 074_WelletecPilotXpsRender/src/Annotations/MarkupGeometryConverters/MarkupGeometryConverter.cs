/*
 * Shared base for the markup-to-Path converters. It holds the markup, derives stroke thickness and
 * brushes from the markup's style, and declares the two conversions each subclass supplies.
 */
using System.Windows.Media;
using System.Windows.Shapes;
using Welletec.Pilot.DataClasses.Markups;

namespace Welletec.Pilot.XpsRender.Annotations.MarkupGeometryConverters
{
    public abstract class MarkupGeometryConverter
    {
        protected Markup Markup;

        protected double StrokeThickness => Markup.Style.StrokeWidth ?? AnnotationsHelper.DefaultDrawingAttributes.Width;

        protected Brush StrokeBrush => ToGeometryBrush(Markup.Style.ColorRgb);

        protected Brush FillBrush => ToGeometryBrush(Markup.Style.BackgroundColorRgb);

        protected MarkupGeometryConverter(Markup markup)
        {
            Markup = markup;
        }

        public abstract Path ToGeometry();

        public abstract CompactMarkup ToCompactMarkup(Path geometry, System.Windows.Size pageSize);

        /// <summary>
        /// A missing colour yields the default drawing colour. Each call creates a new
        /// SolidColorBrush, so each read of StrokeBrush or FillBrush does as well.
        /// </summary>
        protected Brush ToGeometryBrush(int? markupColorRgb)
        {
            if (!markupColorRgb.HasValue)
            {
                return new SolidColorBrush(AnnotationsHelper.DefaultDrawingAttributes.Color);
            }

            return new SolidColorBrush(ColorHelper.FromRgb(markupColorRgb.Value));
        }
    }
}
