using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.RabbitMqConnector.ConnectionProvider.Rules
{
    /// <summary>
    /// Keeps the change rules a client subscribes with, by rule id.
    /// </summary>
    public interface IRulesManager
    {
        IEnumerable<DRule> GetRules();

        DRule CreateRule(Guid ruleId, ChangeType changeType, string fileExtension);

        DRule GetRule(Guid ruleId);
    }
}
