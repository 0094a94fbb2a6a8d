/*
 * Declares two event argument types for reconnect notifications that carry no data.
 */
using System;

namespace Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Common
{
    public class ReconnectEventArgs : EventArgs
    {
    }
    public class ReconnectBeginEventArgs : EventArgs
    {
    }
}
