using System;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Published when a tab is undocked into its own window; Handle is that window's handle.
    /// </summary>
    public class TabUndockedEventArgs : MarshalByRefObject
    {
        public TabUndockedEventArgs(Guid tabId, IntPtr handle)
        {
            TabId = tabId;
            Handle = handle;
        }

        public Guid TabId { get; }
        public IntPtr Handle { get; }
    }
}
