/*
 * Contracts for listing domains and searching users within one domain. DDomainsRequest has no
 * fields, and the search request pairs a DomainName with a SearchRequest string.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DDomainsRequest
    {
    }

    [ProtoContract]
    public sealed class DDomainsResponse
    {
        /// <summary>
        /// Initialized so that a response with no entries deserializes to an empty list rather than
        /// null; the same holds for Users below.
        /// </summary>
        [ProtoMember(1)]
        public List<string> Domains { get; set; } = new List<string>();
    }

    [ProtoContract]
    public sealed class DActiveDirectoryUsersSearchRequest
    {
        [ProtoMember(1)]
        public string DomainName { get; set; }

        [ProtoMember(2)]
        public string SearchRequest { get; set; }
    }

    [ProtoContract]
    public sealed class DActiveDirectoryUsersResponse
    {
        [ProtoMember(1)]
        public List<AdUser> Users { get; set; } = new List<AdUser>();
    }
}
