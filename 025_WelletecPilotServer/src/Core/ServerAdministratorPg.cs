/*
 * Holds the same administrator fields as ServerAdministrator, also tagged for protobuf-net. Every
 * string, including Email and Phone, starts empty rather than null.
 */
using System;
using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;
using ProtoBuf;

namespace Welletec.Pilot.Server.Core
{
    [ProtoContract]
    public class ServerAdministratorPg : IAdministrator, IAuthUser
    {
        public ServerAdministratorPg()
        {
            Id = Guid.Empty;
            Login = string.Empty;
            DisplayName = string.Empty;
            PasswordHash = string.Empty;
            Sid = string.Empty;
            UidDn = string.Empty;
            Email = string.Empty;
            Phone = string.Empty;
            AllowedIp = string.Empty;
            Access = AdminAccess.None;
        }

        [XmlAttribute]
        [ProtoMember(1)]
        public Guid Id { get; set; }
        [XmlAttribute]
        [ProtoMember(2)]
        public string Login { get; set; }
        [XmlAttribute]
        [ProtoMember(3)]
        public string DisplayName { get; set; }
        [XmlAttribute]
        [ProtoMember(4)]
        public string PasswordHash { get; set; }
        [XmlAttribute]
        [ProtoMember(5)]
        public string Sid { get; set; }
        [XmlAttribute]
        [ProtoMember(6)]
        public string UidDn { get; set; }
        [XmlAttribute]
        [ProtoMember(7)]
        public string Email { get; set; }
        [XmlAttribute]
        [ProtoMember(8)]
        public string Phone { get; set; }
        [XmlAttribute]
        [ProtoMember(9)]
        public string AllowedIp { get; set; }
        /// <summary>
        /// Hidden from XML but tagged for protobuf, so protobuf writes the enum value itself while
        /// XML goes through AccessString. AccessString has no tag, so it is not part of the
        /// protobuf contract.
        /// </summary>
        [XmlIgnore]
        [ProtoMember(10)]
        public AdminAccess Access { get; set; }

        /// <summary>
        /// Empty text yields AdminAccess.None. Other text is parsed by name without regard to case,
        /// and an unknown name throws from Enum.Parse.
        /// </summary>
        [XmlAttribute("Access")]
        public string AccessString
        {
            get { return Access.ToString(); }
            set { Access = string.IsNullOrEmpty(value) ? AdminAccess.None : (AdminAccess)Enum.Parse(typeof(AdminAccess), value, true); }
        }
    }
}
