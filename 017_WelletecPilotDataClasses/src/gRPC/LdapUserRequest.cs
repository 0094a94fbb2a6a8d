/*
 * Contracts for LDAP user search and single-user lookup. Search sends a SearchRequest string and
 * gets a list of LdapUser; lookup sends a UserId and gets one LdapUser.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DLdapUsersSearchRequest
    {
        [ProtoMember(1)]
        public string SearchRequest { get; set; }
    }

    [ProtoContract]
    public sealed class DLdapUsersResponse
    {
        /// <summary>
        /// Starts empty, so a search with no hits arrives as an empty list.
        /// </summary>
        [ProtoMember(1)]
        public System.Collections.Generic.List<LdapUser> Users { get; set; } = new System.Collections.Generic.List<LdapUser>();
    }

    [ProtoContract]
    public sealed class DLdapUserRequest
    {
        [ProtoMember(1)]
        public string UserId { get; set; }
    }

    [ProtoContract]
    public sealed class DLdapUserResponse
    {
        [ProtoMember(1)]
        public LdapUser User { get; set; }
    }
}
