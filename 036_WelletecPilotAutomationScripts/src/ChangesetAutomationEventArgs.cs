using Welletec.Pilot.DataClasses;
using System.Collections.Generic;

namespace Welletec.Pilot.AutomationScripts
{
    public class ChangesetAutomationEventArgs : AutomationEventArgs
    {
        /// <summary>
        /// The collection is stored as given, with no copy, so later changes to it show through.
        /// </summary>
        public ChangesetAutomationEventArgs(IReadOnlyCollection<INChange> changes)
        {
            Changes = changes;
        }

        /// <summary>
        /// Список изменений в версии 
        /// </summary>
        public IReadOnlyCollection<INChange> Changes { get; }
    }
}
