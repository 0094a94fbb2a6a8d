/*
 * Event data that carries one received InterprocessCommand to the handlers of an event.
 */
using System;

namespace Welletec.Pilot.Core.IPC
{
    public class CommandReceivedEventArgs : EventArgs
    {
        public CommandReceivedEventArgs(InterprocessCommand command)
        {
            Command = command;
        }

        public InterprocessCommand Command { get; private set; }
    }
}
