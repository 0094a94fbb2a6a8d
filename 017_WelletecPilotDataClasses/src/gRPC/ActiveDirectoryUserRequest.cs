/*
 * Request and response for looking up one AdUser. The request names the user by Sid and DomainName
 * at tags 1 and 2, and the response carries the user at tag 1.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DActiveDirectoryUserRequest
    {
        [ProtoMember(1)]
        public string Sid { get; set; }

        [ProtoMember(2)]
        public string DomainName { get; set; }
    }

    [ProtoContract]
    public sealed class DActiveDirectoryUserResponse
    {
        [ProtoMember(1)]
        public AdUser User { get; set; }
    }
}
