/*
 * Protobuf-serialized attribute value types, which are serialized by their numbers, so existing
 * values must not change.
 */
namespace Welletec.Pilot.Core
{
    using ProtoBuf;

    [ProtoContract]
    public enum MAttrType
    {
        Integer = 0,
        Double = 1,
        DateTime = 2,
        String = 3,
        Decimal = 4,
        Numerator = 5,
        Array = 6,
        UserState = 7,
    }
}
