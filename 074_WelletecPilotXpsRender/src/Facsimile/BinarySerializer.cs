/*
 * Writes an object into an in-memory stream with BinaryFormatter and reads it back, with every
 * type lookup during reading routed through a binder. The binder maps any name containing
 * "Welletec" to the Facsimile type in the running assembly and rejects names outside a fixed list.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Welletec.Pilot.XpsRender.Facsimile
{
    public class BinarySerializer
    {
        public static Stream WriteToStream<T>(T objectToWrite)
        {
            var stream = new MemoryStream();
            var bf = new BinaryFormatter();
            bf.Serialize(stream, objectToWrite);
            // The stream is left positioned at its end after writing, so a caller must rewind it
            // before passing it to ReadFromStream.
            return stream;
        }

        public static T ReadFromStream<T>(Stream stream)
        {
            var bf = new BinaryFormatter();
            var binder = new TypeConverter();
            bf.Binder = binder;
            return (T)bf.Deserialize(stream);
        }
    }

    public class TypeConverter : SerializationBinder
    {
        /// <summary>
        /// The types a facsimile's fields hold; any other type in the stream is refused.
        /// </summary>
        private static readonly string[] FacsimileFieldTypes =
        {
            "System.Guid", "System.IO.Stream", "System.IO.MemoryStream", "System.Windows.Point",
            "System.Windows.VerticalAlignment", "System.Windows.HorizontalAlignment"
        };

        public override System.Type BindToType(string assemblyName, string typeName)
        {
            if (assemblyName.Contains("Welletec") || typeName.Contains("Welletec"))
            {
                // Any Welletec-named type, whatever its actual name or assembly, resolves to
                // Facsimile in the executing assembly.
                typeName = "Welletec.Pilot.XpsRender.Facsimile.Facsimile";
                assemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
            }
            else if (System.Array.IndexOf(FacsimileFieldTypes, typeName) < 0)
                throw new SerializationException("Type not allowed in facsimile data: " + typeName);
            return System.Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
        }
    }
}
