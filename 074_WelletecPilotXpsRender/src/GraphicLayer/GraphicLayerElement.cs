using System;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.XpsRender.GraphicLayer
{
    /// <summary>
    /// An element of a document's graphic layer (a stamp, facsimile or picture placed on a page):
    /// where it stands (offsets from the corner PositionId names, alignment, scale, angle, page)
    /// and which content it shows. It is stored as XML (the files PILOT_GRAPHIC_LAYER_ELEMENT_&lt;ElementId&gt;,
    /// its content in PILOT_CONTENT_GRAPHIC_LAYER_ELEMENT_&lt;ContentId&gt;); the loaded content and the
    /// file it came from are not stored.
    /// </summary>
    [Serializable]
    public class GraphicLayerElement : IGraphicLayerElement
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(GraphicLayerElement));

        public GraphicLayerElement()
        {
        }

        public GraphicLayerElement(Guid elementId, Guid contentId, double offsetY, double offsetX, int positionId,
            Point scale, double angle, VerticalAlignment verticalAlignment, HorizontalAlignment horizontalAlignment,
            string contentType, string metaData, int pageNumber, bool isFloating)
        {
            ElementId = elementId;
            ContentId = contentId;
            OffsetY = offsetY;
            OffsetX = offsetX;
            PositionId = positionId;
            Scale = scale;
            Angle = angle;
            VerticalAlignment = verticalAlignment;
            HorizontalAlignment = horizontalAlignment;
            ContentType = contentType;
            MetaData = metaData;
            PageNumber = pageNumber;
            IsFloating = isFloating;
        }

        public Guid ElementId { get; set; }
        public Guid ContentId { get; set; }
        public double OffsetY { get; set; }
        public double OffsetX { get; set; }
        public Point Scale { get; set; }
        public double Angle { get; set; }
        public int PositionId { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public string ContentType { get; set; }
        public string MetaData { get; set; }
        public int PageNumber { get; set; }
        public bool IsFloating { get; set; }

        [XmlIgnore]
        public string FileName { get; set; }

        [XmlIgnore]
        public IGraphicLayerElementContent GraphicLayerElementContent { get; set; }

        /// <summary>
        /// Takes the placement of a newer copy of the same element (offsets, corner, scale, angle,
        /// alignment, page, floating, metadata); the content it shows and its loaded form stay.
        /// </summary>
        public void Actualize(GraphicLayerElement actual)
        {
            OffsetY = actual.OffsetY;
            OffsetX = actual.OffsetX;
            PositionId = actual.PositionId;
            Scale = actual.Scale;
            Angle = actual.Angle;
            VerticalAlignment = actual.VerticalAlignment;
            HorizontalAlignment = actual.HorizontalAlignment;
            MetaData = actual.MetaData;
            PageNumber = actual.PageNumber;
            IsFloating = actual.IsFloating;
        }

        public string GetFileName()
        {
            return GraphicLayerElementConstants.GRAPHIC_LAYER_ELEMENT + ElementId;
        }

        public string GetContentFileName()
        {
            return GraphicLayerElementConstants.GRAPHIC_LAYER_ELEMENT_CONTENT + ContentId;
        }

        public Stream Serialize()
        {
            var stream = new MemoryStream();
            Serializer.Serialize(stream, this);
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Returns null when the stream holds no graphic layer element.
        /// </summary>
        public static GraphicLayerElement Deserialize(Stream stream)
        {
            try
            {
                return Serializer.Deserialize(stream) as GraphicLayerElement;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }
}
