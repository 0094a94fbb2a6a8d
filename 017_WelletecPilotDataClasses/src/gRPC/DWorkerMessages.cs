/*
 * Messages for creating rules, streaming rule changes, fetching missed changes and accepting them.
 * A subscriber lists rule ids, and each streamed DRuleChange ties one DChangesetData to a rule id.
 * The missed-changes reply groups changesets per rule, and an accept request names a changeset
 * identity and a rule.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DRulesCreateRequest
    {
        [ProtoMember(1)]
        public List<DRule> Rules { get; set; } = new List<DRule>();
    }

    /// <summary>
    /// Empty reply that serializes to zero bytes.
    /// </summary>
    [ProtoContract]
    public sealed class DRulesCreateResponse
    {

    }

    [ProtoContract]
    public sealed class DRuleChangesSubscribeRequest
    {
        [ProtoMember(1)]
        public List<Guid> RuleIds { get; set; } = new List<Guid>();
    }

    [ProtoContract]
    public sealed class DRuleChange
    {
        [ProtoMember(1)]
        public Guid RuleId { get; set; }

        [ProtoMember(2)]
        public DChangesetData Change { get; set; }
    }

    [ProtoContract]
    public sealed class DMissedRuleChangesRequest
    {
        [ProtoMember(1)]
        public List<Guid> RuleIds { get; set; } = new List<Guid>();

        [ProtoMember(2)]
        public int Limit { get; set; }
    }

    [ProtoContract]
    public sealed class DRuleChanges
    {
        [ProtoMember(1)]
        public Guid RuleId { get; set; }

        [ProtoMember(2)]
        public List<DChangesetData> Changes { get; set; } = new List<DChangesetData>();
    }

    [ProtoContract]
    public sealed class DMissedRuleChangesResponse
    {
        [ProtoMember(1)]
        public List<DRuleChanges> Rules { get; set; } = new List<DRuleChanges>();
    }

    [ProtoContract]
    public sealed class DRuleChangeAcceptRequest
    {
        /// <summary>
        /// A Guid, unlike the long changeset positions used elsewhere in these messages.
        /// </summary>
        [ProtoMember(1)]
        public Guid ChangesetIdentity { get; set; }

        [ProtoMember(2)]
        public Guid RuleId { get; set; }
    }
}
