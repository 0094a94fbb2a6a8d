using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// Client side of IEventsApi: a changeset matched by the rule with ruleId.
    /// </summary>
    public interface IEventsCallback
    {
        void NotifyChange(Guid ruleId, DChangesetData changeset);
    }
}
