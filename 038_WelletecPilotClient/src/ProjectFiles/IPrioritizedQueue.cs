/*
 * Accepts actions tagged with an integer priority through Invoke and BeginInvoke.
 */
using System;

namespace Welletec.Pilot.Client.ProjectFiles
{
    interface IPrioritizedQueue
    {
        void Invoke(Action action, int priority);
        void BeginInvoke(Action action, int priority);
    }
}
