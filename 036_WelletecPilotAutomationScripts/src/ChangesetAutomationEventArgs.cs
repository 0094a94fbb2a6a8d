using System;
using Welletec.Pilot.DataClasses;
using System.Collections.Generic;

namespace Welletec.Pilot.AutomationScripts
{
    public class ChangesetAutomationEventArgs : AutomationEventArgs
    {
        /// <summary>
        /// The collection is stored as given, with no copy, so later changes to it show through.
        /// </summary>
        public ChangesetAutomationEventArgs(IReadOnlyCollection<INChange> changes, Guid identity = default)
        {
            Changes = changes;
            Identity = identity;
        }

        /// <summary>
        /// Identity of the changeset the changes belong to; Guid.Empty when the creator did not give it.
        /// </summary>
        public Guid Identity { get; }

        /// <summary>
        /// Список изменений в версии 
        /// </summary>
        public IReadOnlyCollection<INChange> Changes { get; }
    }
}
