using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.RabbitMqConnector.ConnectionProvider.Rules
{
    /// <summary>
    /// Handles one change of a changeset that matched a rule.
    /// </summary>
    public interface IChangeProcessor
    {
        void Process(ChangeType changeType, DChange change, Guid ruleId, Guid changesetId);
    }
}
