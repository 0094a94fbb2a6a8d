/*
 * Mirrors LdapServer with protobuf-net tags added, so the same settings can be stored as XML or as
 * protobuf. Unlike LdapServer, it persists the password as the SecureString's text through
 * EncryptedPassword (tag 3), not as a protected byte array.
 */
using System.Security;
using System.Xml.Serialization;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.DataClasses;
using ProtoBuf;

namespace Welletec.Pilot.Server.Core
{
    [ProtoContract]
    public class LdapServerPg : ILdapServer, IClonableTo<ILdapServer>
    {
        public LdapServerPg()
        {
            Parameters = new Parameters();
        }

        [XmlAttribute]
        [ProtoMember(1)]
        public string Url { get; set; }

        [XmlAttribute]
        [ProtoMember(2)]
        public string UserId { get; set; }

        /// <summary>
        /// Excluded from both serializers; EncryptedPassword is the only persisted form of the
        /// secret.
        /// </summary>
        [XmlIgnore]
        [ProtoIgnore]
        public SecureString Password { get; set; }

        [XmlAttribute]
        [ProtoMember(3)]
        public string EncryptedPassword
        {
            get => SecureStringEx.ConvertToUnsecureString(Password);
            set => Password = SecureStringEx.ConvertToSecureString(value);
        }


        [XmlAttribute]
        [ProtoMember(4)]
        public bool EnableSsl { get; set; }

        [XmlAttribute]
        [ProtoMember(5)]
        public string SslThumbprint { get; set; }

        [XmlAttribute]
        [ProtoMember(6)]
        public bool UseVlv { get; set; }

        /// <summary>
        /// Parameters is a protobuf contract itself, so it is nested as a sub-message under tag 7.
        /// </summary>
        [ProtoMember(7)]
        public Parameters Parameters { get; set; }

        /// <summary>
        /// The password text goes through EncryptedPassword, which gives the clone a new
        /// SecureString. A fresh Parameters object is created, so the two instances share no
        /// mutable parts.
        /// </summary>
        public ILdapServer Clone()
        {
            return new LdapServerPg
            {
                Url = Url,
                UserId = UserId,
                EnableSsl = EnableSsl,
                EncryptedPassword = EncryptedPassword,
                SslThumbprint = SslThumbprint,
                UseVlv = UseVlv,
                Parameters = new Parameters
                {
                    Login = Parameters.Login,
                    DisplayName = Parameters.DisplayName,
                    FullName = Parameters.FullName,
                    Position = Parameters.Position,
                    Mail = Parameters.Mail,
                    Phone = Parameters.Phone,
                    Scope = Parameters.Scope,
                    AccountLock = Parameters.AccountLock,
                    Filter = Parameters.Filter,
                    DistinguishedName = Parameters.DistinguishedName,
                    MaxSearchResults = Parameters.MaxSearchResults
                }
            };
        }

        /// <summary>
        /// Password holds AES-encrypted text; this converts it to a string and decrypts it with
        /// AesEx.
        /// </summary>
        public string GetPassword()
        {
            return AesEx.DecryptAes(Password.ConvertToUnsecureString());
        }
    }
}
