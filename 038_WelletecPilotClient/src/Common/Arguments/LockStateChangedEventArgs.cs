/*
 * Event arguments with no payload; the event itself is the whole message.
 */
using System;

namespace Welletec.Pilot.Client.Common.Arguments
{
    public class LockStateChangedEventArgs : EventArgs
    {
    }
}
