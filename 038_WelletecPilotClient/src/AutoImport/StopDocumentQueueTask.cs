/*
 * Singleton sentinel that DocumentQueue's worker compares by reference in order to stop. It is
 * never started, so Start throws.
 */
using System;

namespace Welletec.Pilot.Client.AutoImport
{
    internal class StopDocumentQueueTask : IProcessDocumentTask
    {
        public static readonly StopDocumentQueueTask Instance = new StopDocumentQueueTask();

        private StopDocumentQueueTask() { }

        void IProcessDocumentTask.Start()
        {
            throw new NotSupportedException();
        }

        public event EventHandler<ProcessDocumentCompletedEventArgs> Completed;
    }
}
