/*
 * Request naming a database, and a response listing ServerExtensionInfo entries, initialized empty
 * so that a response without entries deserializes to an empty list.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DServerExtensionsRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }
    }

    [ProtoContract]
    public sealed class DServerExtensionsResponse
    {
        [ProtoMember(1)]
        public List<ServerExtensionInfo> Extensions { get; set; } = new List<ServerExtensionInfo>();
    }
}
