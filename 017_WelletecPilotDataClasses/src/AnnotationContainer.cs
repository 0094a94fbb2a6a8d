/*
 * Holds one annotation placed on a document page: its identity, version stamp, page position, a
 * kind string and a payload stored as XML text in Data. WriteData and ReadData convert a typed
 * payload to and from that text with XmlSerializer, so a payload must be read back with the same
 * type it was written with. Equality and hashing cover the stored fields but not Markup, and so
 * not the Id derived from it.
 */
namespace Welletec.Pilot.DataClasses
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;
    using Welletec.Pilot.DataClasses.Markups;

    [Serializable]
    public class AnnotationContainer
    {
        public AnnotationContainer()
        {
        }

        /// <summary>
        /// Names available for Kind; nothing in this class checks Kind against them.
        /// </summary>
        public const string TEXT_NOTE_NAME = "TextNote";
        public const string TEXT_STICKY_NOTE_NAME = "TextStickyNote";
        public const string RED_PENCIL_NAME = "RedPencil";
        public const string MARKUP_NAME = "Markup";

        public int Id
        {
            // Derived rather than stored: with no Markup the Id is 0.
            get => Markup?.Id ?? 0;
        }

        public Guid AnnotationId { get; set; }

        public DateTime Version { get; set; }

        public double PositionX { get; set; }

        public double PositionY { get; set; }

        public int PageNumber { get; set; }

        public string Data { get; set; }

        public string Kind { get; set; }

        public CompactMarkup Markup { get; set; }

        public void WriteData<T>(T data) where T : class, new()
        {
            // Indentation is off, so no whitespace is added between elements; NewLineHandling.None
            // leaves line breaks inside values as they are.
            var xmlWriterSettings = new XmlWriterSettings { Indent = false, NewLineHandling = NewLineHandling.None };
            var serializer = new XmlSerializer(typeof(T));
            using (var stringWriter = new StringWriter())
            using (var xmlWriter = XmlWriter.Create(stringWriter, xmlWriterSettings))
            {
                serializer.Serialize(xmlWriter, data);
                // Overwrites any earlier payload.
                Data = stringWriter.ToString();
            }
        }

        public T ReadData<T>() where T : class, new()
        {
            var serializer = new XmlSerializer(typeof(T));
            // A null Data makes StringReader throw ArgumentNullException, and XML whose root does
            // not match T makes Deserialize throw InvalidOperationException.
            using (var reader = new StringReader(Data))
            {
                return serializer.Deserialize(reader) as T;
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as AnnotationContainer;
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (AnnotationId != other.AnnotationId)
                return false;

            if (Version != other.Version)
                return false;

            // double.Epsilon is the smallest positive double, so any larger gap between the two
            // positions makes the containers unequal.
            if (Math.Abs(PositionX - other.PositionX) > double.Epsilon)
                return false;

            if (Math.Abs(PositionY - other.PositionY) > double.Epsilon)
                return false;

            if (PageNumber != other.PageNumber)
                return false;

            if (Data != other.Data)
                return false;

            if (Kind != other.Kind)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = AnnotationId.GetHashCode();
                hashCode = (hashCode*397) ^ Version.GetHashCode();
                hashCode = (hashCode*397) ^ PositionX.GetHashCode();
                hashCode = (hashCode * 397) ^ PositionY.GetHashCode();
                hashCode = (hashCode * 397) ^ PageNumber;
                // A null Data or Kind contributes 1 to the hash, and unchecked lets the
                // multiply-by-397 steps wrap on overflow instead of throwing.
                hashCode = (hashCode * 397) ^ (Data != null ? Data.GetHashCode() : 1);
                hashCode = (hashCode * 397) ^ (Kind != null ? Kind.GetHashCode() : 1);
                return hashCode;
            }
        }
    }
}
