/*
 * Holds the id of the docked tab, set once; it derives from MarshalByRefObject rather than
 * EventArgs.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public class TabDockedEventArgs : MarshalByRefObject
    {
        public TabDockedEventArgs(Guid tabId)
        {
            TabId = tabId;
        }

        public Guid TabId { get; }
    }
}
