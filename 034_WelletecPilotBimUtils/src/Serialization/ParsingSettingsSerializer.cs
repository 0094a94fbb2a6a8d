/*
 * Converts four settings types to and from strings through each type's own static Serializer.
 * Serializing calls SerializeToString. Deserializing encodes the text as UTF-8 into a memory
 * stream, reads the object from it and casts the result to the expected type.
 */
using Welletec.Pilot.BimUtils.SettingsData;
using Welletec.Pilot.BimUtils.Tools;
using System.IO;
using System.Text;

namespace Welletec.Pilot.BimUtils.Serialization
{
    public class ParsingSettingsSerializer : IParsingSettingsSerializer
    {
        public string Serialize(CommonSettings settings)
        {
            return CommonSettings.Serializer.SerializeToString(settings);
        }

        public string Serialize(OptimizationSettings settings)
        {
            return OptimizationSettings.Serializer.SerializeToString(settings);
        }

        public string Serialize(MeshProcessorSettings settings)
        {
            return MeshProcessorSettings.Serializer.SerializeToString(settings);
        }

        public string Serialize(ConverterSettingsValue settings)
        {
            return ConverterSettingsValue.Serializer.SerializeToString(settings);
        }

        public CommonSettings DeserializeCommon(string source)
        {
            // A null source throws from GetBytes before any parsing. The cast throws if the
            // serializer yields another type.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(source)))
            {
                return (CommonSettings)CommonSettings.Serializer.Deserialize(stream);
            }
        }

        public OptimizationSettings DeserializeOptimization(string source)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(source)))
            {
                // Same pattern as DeserializeCommon, so a null source or a result of another type
                // throws in the same way.
                return (OptimizationSettings)OptimizationSettings.Serializer.Deserialize(stream);
            }
        }

        public MeshProcessorSettings DeserializeMesh(string source)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(source)))
            {
                // Same pattern as DeserializeCommon, so a null source or a result of another type
                // throws in the same way.
                return (MeshProcessorSettings)MeshProcessorSettings.Serializer.Deserialize(stream);
            }
        }

        public ConverterSettingsValue DeserializeConverter(string source)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(source)))
            {
                // Same pattern as DeserializeCommon, so a null source or a result of another type
                // throws in the same way.
                return (ConverterSettingsValue)ConverterSettingsValue.Serializer.Deserialize(stream);
            }
        }
    }
}
