/*
 * Carries the id of the tab that became active; as a MarshalByRefObject it crosses app domain
 * boundaries by proxy.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public class ActiveTabChangedEventArgs : MarshalByRefObject
    {
        public ActiveTabChangedEventArgs(Guid activeTabId)
        {
            ActiveTabId = activeTabId;
        }

        public Guid ActiveTabId { get; }
    }
}
