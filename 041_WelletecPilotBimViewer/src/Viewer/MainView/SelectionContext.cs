/*
 * Flags enum whose values are powers of two, so they combine with OR; for example SingleObj |
 * UnloadedIncluded is 9.
 */
using System;

namespace Welletec.Pilot.BimViewer.Viewer.MainView
{
    [Flags]
    public enum SelectionContext
    {
        /// <summary>
        /// HasFlag(None) is always true, so test for None by equality.
        /// </summary>
        None = 0,
        SingleObj = 1,
        ModelPartsIncluded = 2,
        ModelPartsOnly = 4,
        UnloadedIncluded = 8,
        ShortcutsIncluded = 16,
        UnloadedDueToErrorIncluded = 32,
        UnloadedDueToLoadingInProgressIncluded = 64,
    }
}
