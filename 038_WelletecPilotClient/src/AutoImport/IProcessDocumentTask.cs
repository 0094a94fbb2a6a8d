/*
 * Describes a task that is started explicitly and reports its end through a Completed event.
 */
using System;

namespace Welletec.Pilot.Client.AutoImport
{
    public interface IProcessDocumentTask
    {
        void Start();
        event EventHandler<ProcessDocumentCompletedEventArgs> Completed;
    }
}
