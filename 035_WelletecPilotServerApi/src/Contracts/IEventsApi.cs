using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// Change events for administrators: a client subscribes with rules, receives matching changesets
    /// through IEventsCallback, and acknowledges each one; changes not acknowledged can be fetched
    /// again.
    /// </summary>
    public interface IEventsApi
    {
        void SubscribeChanges(IEnumerable<DRule> rules);
        List<Tuple<Guid, DChangesetData[]>> GetMissedChanges();
        List<Tuple<Guid, DChangesetData[]>> GetMissedChanges(int changesetsLimit);
        void AcceptChange(Guid changeId, Guid ruleId);
    }
}
