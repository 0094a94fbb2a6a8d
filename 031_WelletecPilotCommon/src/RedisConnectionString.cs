using System.Xml.Serialization;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Cache store connection string as kept in the server configuration: the password is cut out
    /// of ConnectionString and kept only AES-encrypted in EncryptedPassword (empty when there is
    /// none).
    /// </summary>
    public class RedisConnectionString
    {
        [XmlAttribute]
        public string ConnectionString { get; set; }

        [XmlAttribute]
        public string EncryptedPassword { get; set; }
    }
}
