using System;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// Raised by a connector whose connection to the server failed; carries the failure.
    /// </summary>
    public class FaultedEventArgs : EventArgs
    {
        public FaultedEventArgs(Exception faultException)
        {
            FaultException = faultException;
        }

        public Exception FaultException { get; private set; }
    }
}
