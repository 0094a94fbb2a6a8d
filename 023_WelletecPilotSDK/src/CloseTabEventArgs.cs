/*
 * Holds a tab Guid that only the constructor sets; as a MarshalByRefObject it is passed across
 * application domains by reference.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public class CloseTabEventArgs : MarshalByRefObject
    {
        public CloseTabEventArgs(Guid tabId)
        {
            TabId = tabId;
        }

        public Guid TabId { get; }
    }
}
