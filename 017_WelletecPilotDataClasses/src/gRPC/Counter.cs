/*
 * Request and response contracts for listing, updating and deleting the named counters of one
 * database. Each request names its database through a nested DDatabaseRequest. Update sends a
 * whole DCounter, while delete sends only the counter's name.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{

    #region Counters
    
    [ProtoContract]
    public sealed class DCountersRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }
    }

    [ProtoContract]
    public sealed class DCountersResponse
    {
        [ProtoMember(1)]
        public List<DCounter> Counters { get; set; } = new List<DCounter>();
    }

    [ProtoContract]
    public sealed class DCounterUpdateRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public DCounter Counter { get; set; }
    }

    /// <summary>
    /// Reply with no fields, so it encodes to zero bytes.
    /// </summary>
    [ProtoContract]
    public sealed class DCounterUpdateResponse
    {
    }

    [ProtoContract]
    public sealed class DCounterDeleteRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public string CounterName { get; set; }
    }

    #endregion
}
