/*
 * Converts each of four settings types to and from a string. Serialize is overloaded by parameter
 * type, while each Deserialize has its own name, because C# can't overload on return type alone.
 */
using Welletec.Pilot.BimUtils.SettingsData;

namespace Welletec.Pilot.BimUtils.Serialization
{
    public interface IParsingSettingsSerializer
    {
        string Serialize(CommonSettings settings);

        string Serialize(OptimizationSettings settings);

        string Serialize(MeshProcessorSettings settings);

        string Serialize(ConverterSettingsValue settings);

        CommonSettings DeserializeCommon(string source);

        OptimizationSettings DeserializeOptimization(string source);

        MeshProcessorSettings DeserializeMesh(string source);

        ConverterSettingsValue DeserializeConverter(string source);
    }
}
