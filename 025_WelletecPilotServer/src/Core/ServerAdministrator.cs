/*
 * Describes a server administrator account for the XML configuration: identity, login, password
 * hash, directory identifiers, contact data, an allowed IP value and an access level. The access
 * level is kept as an AdminAccess enum and reaches XML only as the Access attribute text, through
 * AccessString.
 */
using System;
using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Core
{
    public class ServerAdministrator : IAdministrator, IAuthUser
    {
        public ServerAdministrator()
        {
            Id = Guid.Empty;
            Login = string.Empty;
            PasswordHash = string.Empty;
            Sid = string.Empty;
            UidDn = string.Empty;
            DisplayName = string.Empty;
            AllowedIp = string.Empty;
            Access = AdminAccess.None;
        }

        [XmlAttribute]
        public Guid Id { get; set; }

        [XmlAttribute]
        public string Login { get; set; }

        [XmlAttribute]
        public string DisplayName { get; set; }

        [XmlAttribute]
        public string PasswordHash { get; set; }

        [XmlAttribute]
        public string Sid { get; set; }

        [XmlAttribute]
        public string UidDn { get; set; }

        [XmlAttribute]
        public string Email { get; set; }

        [XmlAttribute]
        public string Phone { get; set; }

        [XmlAttribute]
        public string AllowedIp { get; set; }

        [XmlIgnore]
        public AdminAccess Access { get; set; }

        /// <summary>
        /// Empty or missing text maps to AdminAccess.None. Any other text is parsed as a name
        /// without regard to case, and an unrecognized name makes Enum.Parse throw during loading.
        /// </summary>
        [XmlAttribute("Access")]
        public string AccessString
        {
            get { return Access.ToString(); }
            set { Access = string.IsNullOrEmpty(value) ? AdminAccess.None : (AdminAccess)Enum.Parse(typeof(AdminAccess), value, true); }
        }
    }
}
