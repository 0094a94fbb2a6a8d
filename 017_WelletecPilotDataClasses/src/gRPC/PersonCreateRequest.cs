/*
 * Two import requests, each naming a database at tag 1. The Active Directory variant names the
 * user by Sid and DomainName; the LDAP variant names the user by LdapLogin. DPersonCreateResponse
 * carries one DPerson at tag 1.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DActiveDirectoryUserImportRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public string Sid { get; set; }

        [ProtoMember(3)]
        public string DomainName { get; set; }
    }

    [ProtoContract]
    public sealed class DLdapUserImportRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public string LdapLogin { get; set; }
    }

    [ProtoContract]
    public sealed class DPersonCreateResponse
    {
        [ProtoMember(1)]
        public DPerson Person { get; set; }
    }
}
