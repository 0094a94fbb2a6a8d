/*
 * Contracts for reading and replacing the UrlHandler list. The update request and the read
 * response each carry the whole list at tag 1, and the other two messages have no fields.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DUrlHandlersUpdateRequest
    {
        [ProtoMember(1)]
        public List<UrlHandler> UrlHandlers { get; set; } = new List<UrlHandler>();
    }

    [ProtoContract]
    public sealed class DUrlHandlersUpdateResponse
    {
    }

    [ProtoContract]
    public sealed class DUrlHandlersRequest
    {
    }

    [ProtoContract]
    public sealed class DUrlHandlersResponse
    {
        [ProtoMember(1)]
        public List<UrlHandler> UrlHandlers { get; set; } = new List<UrlHandler>();
    }
}
