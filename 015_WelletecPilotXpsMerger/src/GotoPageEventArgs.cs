/*
 * Carries the 1-based page number that a go-to-page request asks the view to show.
 */
using System;

namespace Welletec.Pilot.XpsMerger
{
    public class GoToPageEventArgs: EventArgs
    {
        public int PageNumber { get; private set; }

        public GoToPageEventArgs(int pageNumber)
        {
            PageNumber = pageNumber;
        }
    }
}
