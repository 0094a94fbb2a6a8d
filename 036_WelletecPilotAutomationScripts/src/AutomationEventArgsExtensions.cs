/*
 * Extension method that reads a changeset identity from automation event arguments, when the
 * arguments are the changeset kind.
 */
using System;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Newtonsoft.Json;

namespace Welletec.Pilot.AutomationScripts
{
    public static class AutomationEventArgsExtensions
    {
        public static Guid? GetChangesetIdentity(this AutomationEventArgs e)
        {
            // Yields null when e is null or is another event-args type.
            return (e as ChangesetAutomationEventArgs)?.Identity;
        }
    }
}
