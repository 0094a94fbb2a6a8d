using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    /// <summary>
    /// Terminates the session with this id; Guid.Empty when unset.
    /// </summary>
    [ProtoContract]
    public sealed class DSessionTerminateRequest
    {
        [ProtoMember(1)]
        public Guid SessionId { get; set; }
    }
}
