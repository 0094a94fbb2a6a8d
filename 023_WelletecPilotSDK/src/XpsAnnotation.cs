using System;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// An annotation of an XPS document page as the viewer hands it to add-ins and takes it back:
    /// its id, type and kind, the author's mark, the document version it belongs to, its place on
    /// the page and the add-in's own data.
    /// </summary>
    public class XpsAnnotation
    {
        public Guid AnnotationId { get; set; }
        public int TypeId { get; set; }
        public string Kind { get; set; }
        public string Mark { get; set; }
        public DateTime Version { get; set; }
        public int PageNumber { get; set; }
        public double PositionX { get; set; }
        public double PositionY { get; set; }
        public string Data { get; set; }
    }
}
