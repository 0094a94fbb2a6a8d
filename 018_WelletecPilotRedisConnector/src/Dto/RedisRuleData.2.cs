/*
 * Protobuf-net contract that pairs a rule id with DChangesetData. Neither property has a setter,
 * so only the two-argument constructor assigns them, and the empty constructor leaves them at
 * their defaults.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using ProtoBuf;
using System;

namespace Welletec.Pilot.RedisConnector.Dto
{
    [ProtoContract]
    public class RedisRuleData
    {
        [ProtoMember(1)]
        public Guid RuleId { get; }

        [ProtoMember(2)]
        public DChangesetData ChangesetData { get; }

        public RedisRuleData() { }

        public RedisRuleData(Guid ruleId, DChangesetData changesetData)
        {
            RuleId = ruleId;
            ChangesetData = changesetData;
        }
    }
}
