using System;
using Welletec.Pilot.DataClasses;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector.Dto
{
    /// <summary>
    /// A changeset queued in the changesets stream for whichever node takes it, with the client
    /// address it came from and the version of the server that queued it.
    /// </summary>
    [ProtoContract]
    public class RedisChangesetData
    {
        [ProtoMember(1)]
        public DChangesetData ChangesetData { get; set; }

        [ProtoMember(2)]
        public string IPAddress { get; set; }

        [ProtoIgnore]
        public Version ServerVersion { get; set; }

        /// <summary>
        /// System.Version has no protobuf contract, so it travels as its text form.
        /// </summary>
        [ProtoMember(3)]
        private string ServerVersionText
        {
            get => ServerVersion?.ToString();
            set => ServerVersion = value == null ? null : Version.Parse(value);
        }

        public RedisChangesetData() { }

        public RedisChangesetData(DChangesetData changesetData, string ipAddress, Version serverVersion)
        {
            ChangesetData = changesetData;
            IPAddress = ipAddress;
            ServerVersion = serverVersion;
        }
    }
}
