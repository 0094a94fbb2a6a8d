/*
 * Carries a list of IPageInfo pages to handlers; the list passed in is stored as given, not
 * copied.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.XpsRender.Merger;

namespace Welletec.Pilot.XpsMerger
{
    public class RemovedPagesEventArgs : EventArgs
    {
        public List<IPageInfo> Pages { get; private set; }

        public RemovedPagesEventArgs(List<IPageInfo> pages)
        {
            Pages = pages;
        }
    }
}
