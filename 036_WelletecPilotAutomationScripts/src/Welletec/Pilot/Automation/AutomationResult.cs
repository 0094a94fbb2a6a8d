/*
 * Carries the result of HandleAsync: the backend's changes after automation ran, and whether any
 * pass made changes. Empty is the shared value for no changes.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Automation
{
    public class AutomationResult
    {
        public AutomationResult(IReadOnlyList<DChange> changes, bool anyAutomationDone)
        {
            Changes = changes;
            AnyAutomationDone = anyAutomationDone;
        }

        public static readonly AutomationResult Empty = new AutomationResult(Array.Empty<DChange>(), false);

        public IReadOnlyList<DChange> Changes { get; }

        public bool AnyAutomationDone { get; }
    }
}
