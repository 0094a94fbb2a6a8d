using System;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Published when the client unloads its plug-ins.
    /// </summary>
    public class UnloadedEventArgs : MarshalByRefObject
    {
    }
}
