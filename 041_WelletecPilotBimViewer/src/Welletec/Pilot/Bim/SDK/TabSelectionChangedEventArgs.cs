using System;

namespace Welletec.Pilot.Bim.SDK
{
    /// <summary>
    /// The tab selected now and the one selected before; either is null when it is not one of the
    /// add-in's tabs (the previous one also before the first selection).
    /// </summary>
    public class TabSelectionChangedEventArgs : EventArgs
    {
        public TabSelectionChangedEventArgs(ITab selectedTab, ITab previousTab)
        {
            SelectedTab = selectedTab;
            PreviousTab = previousTab;
        }

        public ITab SelectedTab { get; }

        public ITab PreviousTab { get; }
    }
}
