/*
 * Event arguments carrying one exception, which only the constructor can set.
 */
using System;

namespace Welletec.Pilot.XpsRender.Tools
{
    public class ErrorEventArgs : EventArgs
    {
        public Exception Exception { get; private set; }

        public ErrorEventArgs(Exception e)
        {
            Exception = e;
        }
    }
}
