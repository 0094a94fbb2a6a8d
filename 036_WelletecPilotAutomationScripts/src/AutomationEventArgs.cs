/*
 * Empty abstract EventArgs base that the changeset and document-opened automation event arguments
 * derive from.
 */
using System;

namespace Welletec.Pilot.AutomationScripts
{
    public abstract class AutomationEventArgs : EventArgs
    {
    }
}
