/*
 * Carries the deserialized PipeCommand to MessageReceivedEvent subscribers.
 */
using System;

namespace Welletec.Pilot.Pipes
{
    public class MessageReceivedEventArgs : EventArgs
    {
        public PipeCommand Message { get; set; }
    }
}
