/*
 * Carries a task's success flag, which DocumentQueue passes on to the enqueuer's callback.
 */
using System;

namespace Welletec.Pilot.Client.AutoImport
{
    public class ProcessDocumentCompletedEventArgs : EventArgs
    {
        public bool Succeed { get; private set; }

        public ProcessDocumentCompletedEventArgs(bool succeed)
        {
            Succeed = succeed;
        }
    }
}
