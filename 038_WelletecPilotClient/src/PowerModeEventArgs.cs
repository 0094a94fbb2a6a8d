/*
 * Event data holding one message string, which only this class can set, here through its
 * constructor.
 */
using System;

namespace Welletec.Pilot.Client
{
    class PowerModeEventArgs : EventArgs
    {
        public string Message { get; private set; }

        public PowerModeEventArgs(string message)
        {
            Message = message;
        }
    }
}
