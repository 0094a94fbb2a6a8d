/*
 * Protobuf-contract severity levels rising from Info at 0 to Error at 2.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public enum DiagnosticSeverity
    {
        Info = 0,
        Warning = 1,
        Error = 2,
    }
}
