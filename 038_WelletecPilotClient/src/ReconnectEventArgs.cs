using System;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Published on the client's event aggregator when the client is about to reconnect to the
    /// server (the tab host closes the tabs it cannot keep). Carries no data: the event is the signal.
    /// </summary>
    public class ReconnectBeginEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Published on the client's event aggregator once the client has reconnected (the main view
    /// models, the notification tabs and the document trackers start again). Carries no data.
    /// </summary>
    public class ReconnectEventArgs : EventArgs
    {
    }
}
