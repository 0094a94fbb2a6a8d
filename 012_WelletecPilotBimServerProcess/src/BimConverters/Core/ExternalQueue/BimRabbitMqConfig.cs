using System;
using ProtoBuf;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.BimConverters.Core.ExternalQueue
{
    /// <summary>
    /// Where the BIM server takes its tasks from RabbitMQ; kept in the service settings with the
    /// password encrypted. An empty host means no RabbitMQ: the tasks then come from the server.
    /// </summary>
    [ProtoContract]
    [Serializable]
    public class BimRabbitMqConfig
    {
        public BimRabbitMqConfig()
        {
        }

        public BimRabbitMqConfig(string hostName, int port, string userName, string password)
        {
            HostName = hostName;
            Port = port;
            UserName = userName;
            EncryptedPassword = password.EncryptAes();
        }

        [ProtoMember(1)]
        public string HostName { get; set; }

        [ProtoMember(2)]
        public int Port { get; set; }

        [ProtoMember(3)]
        public string UserName { get; set; }

        [ProtoMember(4)]
        public string EncryptedPassword { get; set; }

        public bool IsInitialized => !string.IsNullOrEmpty(HostName);
    }
}
