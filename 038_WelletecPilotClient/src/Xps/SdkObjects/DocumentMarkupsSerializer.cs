/*
 * Reads a stored markups attribute value with ProtoSerializer as a CompactMarkupCollection and
 * flattens its versions into one array of SDK DocumentMarkup objects, each stamped with the
 * version number it came from.
 */
using System.IO;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Markups;
using Welletec.Pilot.SDK.DocumentAnnotations;
using GeometryKind = Welletec.Pilot.SDK.DocumentAnnotations.GeometryKind;
using MarkupTextDecorationKind = Welletec.Pilot.SDK.DocumentAnnotations.MarkupTextDecorationKind;
using MarkupLineStyle = Welletec.Pilot.SDK.DocumentAnnotations.MarkupLineStyle;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.Xps.SdkObjects
{
    public class DocumentMarkupsSerializer : IDocumentMarkupsSerializer
    {
        public DocumentMarkup[] DeserializeMarkups(byte[] markupsAttrValue)
        {
            using (var memoryStream = new MemoryStream(markupsAttrValue))
            {
                // SelectMany keeps version order, then markup order: two versions holding 3 and 2
                // markups give a 5-element array whose first three entries carry the first
                // version's number.
                return ProtoSerializer.Deserialize<CompactMarkupCollection>(memoryStream).Versions
                    .SelectMany(ToDocumentMarkups).ToArray();
            }
        }

        private DocumentMarkup[] ToDocumentMarkups(CompactMarkupVersion markupVersion)
        {
            // Enum fields are converted by numeric value through byte, so each SDK enum must keep
            // the same numbers as its compact counterpart; nullable ones stay null, and Points and
            // ImageBytes become new arrays when present.
            return markupVersion.Markups.Select(x => new DocumentMarkup
            {
                Id = x.Id,
                Version = markupVersion.Version,
                Page = x.Page,
                Subtype = (MarkupSubtype)(byte)x.Subtype,
                Geometry = (GeometryKind)(byte)x.Geometry,
                X = x.X,
                Y = x.Y,
                W = x.W,
                H = x.H,
                X2 = x.X2,
                Y2 = x.Y2,
                Points = x.Points?.ToArray(),
                LineEndings = x.LineEndings,
                TextDecorationKind = (MarkupTextDecorationKind?)(byte?)x.TextDecorationKind,
                ColorRgb = x.ColorRgb,
                BackgroundRgb = x.BackgroundRgb,
                LineStyle = (MarkupLineStyle?)(byte?)x.LineStyle,
                StrokeWidth = x.StrokeWidth,
                ImageBytes = x.ImageBytes?.ToArray(),
                TextContent = x.TextContent,
                Flags = x.Flags
            }).ToArray();
        }
    }
}
