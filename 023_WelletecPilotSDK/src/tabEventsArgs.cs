/*
 * Event argument types derive from MarshalByRefObject, so handlers in another AppDomain reach them
 * through a proxy rather than a copy; the tab variants carry a title, the rest carry no data.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public class OfflineEventsArgs : MarshalByRefObject
    {
    }

    public class OnlineEventsArgs : MarshalByRefObject
    {
    }

    public class CloseTabEventsArgs : MarshalByRefObject
    {
        /// <summary>
        /// Stores the title as given, including null, without any check.
        /// </summary>
        public CloseTabEventsArgs(String tabTitle)
        {
            TabTitle = tabTitle;
        }

        public String TabTitle { get; private set; }
    }

    public class OpenTabEventsArgs : MarshalByRefObject
    {
        public OpenTabEventsArgs(String tabTitle)
        {
            TabTitle = tabTitle;
        }

        /// <summary>
        /// The private setter means the title can change only inside this class, and here only the
        /// constructor sets it.
        /// </summary>
        public String TabTitle { get; private set; }
    }

    public class LoadedEventsArgs : MarshalByRefObject
    {
    }

    public class UnloadedEventsArgs : MarshalByRefObject
    {
    }
}
