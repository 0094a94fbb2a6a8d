using System;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Published to a plug-in's event aggregators once all of its services are registered.
    /// </summary>
    public class LoadedEventArgs : MarshalByRefObject
    {
    }
}
