/*
 * Protobuf-net message tying a rule Guid to a DChangesetData; private setters mean only the
 * constructor or protobuf-net deserialization assign the members.
 */
using System;
using Welletec.Pilot.DataClasses;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector.Dto
{
    [ProtoContract]
    public class RedisRuleData
    {
        [ProtoMember(1)]
        public Guid RuleId { get; private set; }

        [ProtoMember(2)]
        public DChangesetData ChangesetData { get; private set; }

        public RedisRuleData() { }

        public RedisRuleData(Guid ruleId, DChangesetData changesetData)
        {
            RuleId = ruleId;
            ChangesetData = changesetData;
        }
    }
}
