/*
 * Event data that carries an exception to error handlers; the exception is set once, in the
 * constructor.
 */
using System;


namespace Welletec.Pilot.ClientCore
{
    public class ErrorOccuredEventArgs : EventArgs
    {
        public Exception Exception { get; private set; }

        public ErrorOccuredEventArgs(Exception e)
        {
            Exception = e;
        }
    }
}
