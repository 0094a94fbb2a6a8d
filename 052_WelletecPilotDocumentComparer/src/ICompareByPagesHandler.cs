/*
 * Contract for the page-range toolbar side of comparison: raising page-range changes, showing,
 * hiding or labelling toolbars, and setting page limits.
 */
using System;
using Welletec.Pilot.XpsRender.Compare;

namespace Welletec.Pilot.DocumentComparer
{
    public interface ICompareByPagesHandler
    {
        event EventHandler<CompareByPagesEventArgs> OnComparablePagesChanged;
        void ShowEmptyToolBar();
        void SetTextForEmptyToolBar(string leftRangeText, string rightRangeText);
        void ShowToolBar();
        void HideAllTollBars();
        /// <summary>
        /// Left and right documents each get their own page limit.
        /// </summary>
        void SetMaxPages(int leftMaxPage, int rightMaxPage);
    }
}
