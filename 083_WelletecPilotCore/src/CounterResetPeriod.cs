/*
 * Period after which a counter resets, with None as the protobuf zero default.
 */
using ProtoBuf;

namespace Welletec.Pilot.Core
{
    [ProtoContract]
    public enum CounterResetPeriod
    {
        None,
        Monthly,
        Quarterly,
        Yearly,
    }
}
