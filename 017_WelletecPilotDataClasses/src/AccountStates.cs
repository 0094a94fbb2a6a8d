/*
 * Protobuf-contract account state; None is zero and so the default.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public enum AccountStates
    {
        None,
        Active,
        Inactive
    }
}
