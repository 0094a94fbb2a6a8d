using System;
using Welletec.Pilot.Server.Core;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector.Dto
{
    /// <summary>
    /// The result of a changeset processed on another node, stamped with that node's server
    /// version. ChangeResult is null when the processing failed or was refused.
    /// </summary>
    [ProtoContract]
    public class RedisDatabaseChangeResultData
    {
        [ProtoMember(1)]
        public DatabaseChangeResultRedisDto ChangeResult { get; set; }

        [ProtoIgnore]
        public Version ServerVersion { get; set; }

        [ProtoMember(2)]
        private string ServerVersionText
        {
            get => ServerVersion?.ToString();
            set => ServerVersion = value == null ? null : Version.Parse(value);
        }

        public DatabaseChangeResult ConvertToModel()
        {
            return ChangeResult?.ConvertToModel();
        }

        public static RedisDatabaseChangeResultData ConvertFromModel(DatabaseChangeResult model, Version serverVersion)
        {
            return new RedisDatabaseChangeResultData
            {
                ChangeResult = model == null ? null : DatabaseChangeResultRedisDto.ConvertFromModel(model),
                ServerVersion = serverVersion
            };
        }
    }
}
