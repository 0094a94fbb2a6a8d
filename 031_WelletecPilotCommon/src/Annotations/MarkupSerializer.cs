/*
 * Converts a MarkupCollection to and from bytes by going through its compact form and
 * ProtoSerializer.
 */
using System.IO;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Markups;

namespace Welletec.Pilot.Common.Annotations
{
    public class MarkupSerializer
    {
        /// <summary>
        /// The bytes must hold a CompactMarkupCollection written by Serialize; they are read back
        /// and expanded with FromCompact.
        /// </summary>
        public static MarkupCollection Deserialize(byte[] serialized)
        {
            using (var stream = new MemoryStream(serialized))
            {
                var compactCollection = ProtoSerializer.Deserialize<CompactMarkupCollection>(stream);
                return MarkupCollection.FromCompact(compactCollection);
            }
        }

        public static byte[] Serialize(MarkupCollection collection)
        {
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, collection.ToCompact());
                stream.Position = 0;
                return stream.ToArray();
            }
        }
    }
}
