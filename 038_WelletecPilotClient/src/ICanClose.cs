using System;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// Asked before its tab closes: false keeps the tab open (for example while unsaved changes
    /// wait for an answer); bringIntoView shows the tab before the user is asked.
    /// </summary>
    public interface ICanClose
    {
        bool CanClose(Action bringIntoView);

        /// <summary>
        /// Drops what the content shows; isClose is set when its tab closes for good.
        /// </summary>
        void Clear(bool isClose = false);
    }
}
