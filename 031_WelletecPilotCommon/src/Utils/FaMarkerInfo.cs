using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Welletec.Pilot.Common.Utils
{
    /// <summary>
    /// The marker file a file archive volume keeps in its root, named "&lt;archive id&gt;.pilotfa".
    /// The name alone identifies the archive; the content records the id, whether the volume was
    /// writable and where the marker was written.
    /// </summary>
    public class FaMarkerInfo
    {
        public const string MARKER_EXTENSION = ".pilotfa";

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(FaMarkerInfo));

        public FaMarkerInfo()
        {
        }

        public FaMarkerInfo(Guid id, bool isWritable)
        {
            Id = id;
            IsWritable = isWritable;
        }

        public Guid Id { get; set; }

        public bool IsWritable { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// The marker content (XML) for the given marker path.
        /// </summary>
        public static string GetFaMarker(string markerPath, FaMarkerInfo info)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));

            var content = new FaMarkerInfo(info.Id, info.IsWritable) { Path = markerPath };
            using (var writer = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(writer, new XmlWriterSettings { Indent = true }))
                    Serializer.Serialize(xmlWriter, content);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Writes the marker file to a local path, replacing one that is there.
        /// </summary>
        public static void WriteToFile(string markerPath, FaMarkerInfo info)
        {
            File.WriteAllText(markerPath, GetFaMarker(markerPath, info));
        }

        /// <summary>
        /// True for a path whose file name ends with the marker extension (any letter case).
        /// </summary>
        public static bool IsFaMarkerFile(string path)
        {
            return !string.IsNullOrEmpty(path)
                   && string.Equals(System.IO.Path.GetExtension(path), MARKER_EXTENSION, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The archive id in the marker's file name; Guid.Empty when the name is not a Guid.
        /// Works for local paths and S3 keys alike.
        /// </summary>
        public static Guid ExtractFaId(string markerPath)
        {
            if (string.IsNullOrEmpty(markerPath))
                return Guid.Empty;

            var name = System.IO.Path.GetFileNameWithoutExtension(markerPath);
            return Guid.TryParse(name, out var id) ? id : Guid.Empty;
        }
    }
}
