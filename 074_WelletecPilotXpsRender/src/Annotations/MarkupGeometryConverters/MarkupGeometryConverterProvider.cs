/*
 * Picks the converter for a markup by its runtime type and passes the markup to that converter's
 * constructor; unlisted types throw NotSupportedException.
 */
using Welletec.Pilot.DataClasses.Markups;

namespace Welletec.Pilot.XpsRender.Annotations.MarkupGeometryConverters
{
    public static class MarkupGeometryConverterProvider
    {
        public static MarkupGeometryConverter GetConverter(Markup markup)
        {
            // Cases are tested top to bottom, so a markup that matches several patterns gets the
            // first. A null markup matches no case and reaches default, where markup.GetType()
            // throws NullReferenceException.
            switch (markup)
            {
                case PolylineMarkup polylineMarkup: return new PolylineMarkupGeometryConverter(polylineMarkup);
                case InkMarkup inkMarkup: return new InkMarkupGeometryConverter(inkMarkup);
                case PolygonMarkup polygonMarkup: return new PolygonMarkupGeometryConverter(polygonMarkup);
                case LineMarkup lineMarkup: return new LineGeometryConverter(lineMarkup);
                case EllipseMarkup ellipseMarkup: return new EllipseMarkupGeometryConverter(ellipseMarkup);
                case RectangleMarkup rectangleMarkup: return new RectangleMarkupGeometryConverter(rectangleMarkup);
                case TextDecorationMarkup textDecorationMarkup: return new TextDecorationMarkupGeometryConverter(textDecorationMarkup);
                default: throw new System.NotSupportedException(markup.GetType().Name + " markup type is not supported");
            }
        }
    }
}
