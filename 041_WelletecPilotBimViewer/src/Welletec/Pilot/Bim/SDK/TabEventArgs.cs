using System;

namespace Welletec.Pilot.Bim.SDK
{
    /// <summary>
    /// The tab that was opened; null when the page is not one of the add-in's tabs.
    /// </summary>
    public class TabEventArgs : EventArgs
    {
        public TabEventArgs(ITab tab)
        {
            Tab = tab;
        }

        public ITab Tab { get; }
    }
}
