using System;
using MarkupSubtype = Welletec.Pilot.DataClasses.Markups.MarkupSubtype;

namespace Welletec.Pilot.SDK.DocumentAnnotations
{
    /// <summary>
    /// One markup of a document version, as the client stores it: its page, kind, geometry and
    /// style. Values the markup does not have are null.
    /// </summary>
    [Serializable]
    public class DocumentMarkup
    {
        public int Id { get; set; }
        public long Version { get; set; }
        public int Page { get; set; }
        public MarkupSubtype Subtype { get; set; }
        public GeometryKind Geometry { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float W { get; set; }
        public float H { get; set; }
        public float X2 { get; set; }
        public float Y2 { get; set; }
        public float[] Points { get; set; }
        public byte? LineEndings { get; set; }
        public MarkupTextDecorationKind? TextDecorationKind { get; set; }
        public int? ColorRgb { get; set; }
        public int? BackgroundRgb { get; set; }
        public MarkupLineStyle? LineStyle { get; set; }
        public float? StrokeWidth { get; set; }
        public byte[] ImageBytes { get; set; }
        public string TextContent { get; set; }
        public byte? Flags { get; set; }
    }
}
