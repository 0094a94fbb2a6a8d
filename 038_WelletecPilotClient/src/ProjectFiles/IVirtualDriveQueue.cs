/*
 * Accepts actions with an integer priority through either Invoke or BeginInvoke.
 */
using System;

namespace Welletec.Pilot.Client.ProjectFiles
{
    interface IVirtualDriveQueue
    {
        void Invoke(Action action, int priority);
        void BeginInvoke(Action action, int priority);
    }
}
