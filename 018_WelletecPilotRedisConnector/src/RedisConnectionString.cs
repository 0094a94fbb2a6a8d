using System;
using ProtoBuf;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Cache store connection settings as kept in the server configuration: the connection string
    /// without its password, and the password in encrypted form (see RedisStatics).
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class RedisConnectionString
    {
        [ProtoMember(1)]
        public string ConnectionString { get; set; }

        [ProtoMember(2)]
        public string EncryptedPassword { get; set; }
    }
}
