/*
 * Describes where a facsimile image sits on a page: its offsets, rotation angle, scale, alignments
 * and position id. It converts to and from XML with XmlSerializer. The Stream property is marked
 * XmlIgnore, so only the descriptive fields, including ImageSource, pass through Serialize and
 * Deserialize. GetFileName derives a name from PositionId alone.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace Welletec.Pilot.XpsRender.Facsimile
{
    [Serializable]
    public class	Facsimile : Welletec.Pilot.SDK.IFacsimile
    {
        public Guid Id { get; set; }
        public double OffsetY { get; set; }
        public double OffsetX { get; set; }
        public double Angle { get; set; }
        public int PositionId { get; set; }
        public Point Scale { get; set; }
        [XmlIgnore]
        public Stream Stream { get; set; }
        public string ImageSource { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; this one also gives Stream an
        /// empty MemoryStream.
        /// </summary>
        public Facsimile()
        {
            Stream = new MemoryStream();
        }

        public Facsimile(Guid id, double offsetY, double offsetX, int positionId, Point scale, double angle,
            string imageSource, VerticalAlignment verticalAlignment, HorizontalAlignment horizontalAlignment)
        {
            Id = id;
            OffsetY = offsetY;
            OffsetX = offsetX;
            Scale = scale;
            Angle = angle;
            PositionId = positionId;
            ImageSource = imageSource;
            VerticalAlignment = verticalAlignment;
            HorizontalAlignment = horizontalAlignment;
        }

        public string GetFileName()
        {
            // The name depends only on PositionId, so facsimiles that share a position id get the
            // same name; PositionId 3 gives "PILOT_FACSIMILE_3".
            return "PILOT_FACSIMILE_" + PositionId;
        }

        public Stream Serialize()
        {
            var serializer = new XmlSerializer(typeof (Welletec.Pilot.XpsRender.Facsimile.Facsimile));
            var stream = new MemoryStream();
            // After writing, the returned stream is positioned at its end, so a reader must seek
            // to 0 before reading it back.
            serializer.Serialize(stream, this);
            return stream;
        }

        public static Welletec.Pilot.XpsRender.Facsimile.Facsimile Deserialize(Stream stream)
        {
            var serializer = new XmlSerializer(typeof (Welletec.Pilot.XpsRender.Facsimile.Facsimile));

            // DTD processing is prohibited and no resolver is set, so the reader does not load
            // external DTDs or entities.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var reader = XmlReader.Create(stream, settings))
            {
                // The "as" cast gives null if the root deserializes to some other type. CloseInput
                // keeps its default, so disposing the reader leaves the caller's stream open.
                var resultObj = serializer.Deserialize(reader) as Welletec.Pilot.XpsRender.Facsimile.Facsimile;

                return resultObj;
            }
        }
    }
}
