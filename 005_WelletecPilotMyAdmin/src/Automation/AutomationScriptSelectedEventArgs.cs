/*
 * Carries the script chosen in the list. Script is null when the selection is cleared.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin.Automation
{
    public class AutomationScriptSelectedEventArgs : EventArgs
    {
        public AutomationScriptSelectedEventArgs(AutomationScript script)
        {
            Script = script;
        }

        public AutomationScript Script { get; }
    }
}
