/*
 * Holds LDAP server connection settings and nests the search settings as a second protobuf-net
 * contract.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class LdapServer
    {
        [ProtoMember(1)]
        public string Url { get; set; }

        [ProtoMember(2)]
        public string Login { get; set; }

        [ProtoMember(3)]
        public bool EnableSsl { get; set; }

        [ProtoMember(4)]
        public string SslThumbprint { get; set; }

        [ProtoMember(5)]
        public bool UseVlv { get; set; }

        /// <summary>
        /// Serialized as a nested message. It stays null unless assigned, because nothing here
        /// creates it.
        /// </summary>
        [ProtoMember(6)]
        public LdapParameters LdapParameters { get; set; }
    }
}
