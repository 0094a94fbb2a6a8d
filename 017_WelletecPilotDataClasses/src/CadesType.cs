/*
 * Protobuf-contract CAdES signature levels, preceded by Unknown and NotCades at 0 and 1.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public enum CadesType
    {
        Unknown,
        NotCades,
        CadesBes,
        CadesEpes,
        CadesT,
        CadesC,
        CadesXLT1,
        CadesXLT2,
        CadesA
    }
}
