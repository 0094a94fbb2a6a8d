/*
 * Connection settings for a RabbitMQ broker, serializable through protobuf and XML. The password
 * is held in memory as a SecureString and is serialized only through the EncryptedPassword
 * property.
 */
using System;
using System.Security;
using System.Xml.Serialization;
using Welletec.Pilot.Common.DataProtection;
using ProtoBuf;

namespace Welletec.Pilot.Common
{
    [Serializable]
    [ProtoContract]
    public class RabbitConfig
    {
        [XmlIgnore]
        [ProtoIgnore]
        public SecureString Password;

        [ProtoMember(1)]
        public string UserName { get; set; }

        [ProtoMember(2)]
        public string HostName { get; set; }

        [ProtoMember(3)]
        public int Port { get; set; }

        /// <summary>
        /// The configuration counts as initialized once HostName has non-whitespace text; user
        /// name, port and password are not checked.
        /// </summary>
        [XmlIgnore]
        [ProtoIgnore]
        public bool IsInitialized => !string.IsNullOrWhiteSpace(HostName);

        /// <summary>
        /// Getter and setter convert between Password and a plain string through SecureStringEx, so
        /// writing this property replaces Password.
        /// </summary>
        [XmlAttribute]
        [ProtoMember(4)]
        public string EncryptedPassword
        {
            get => SecureStringEx.ConvertToUnsecureString(Password);
            set => Password = SecureStringEx.ConvertToSecureString(value);
        }
    }
}
