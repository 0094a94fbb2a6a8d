/*
 * Protobuf-contract period after which a counter restarts; None is the zero default.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public enum CounterResetPeriod
    {
        None = 0,
        Monthly = 1,
        Quarterly = 2,
        Yearly = 3
    }
}
