/*
 * Carries the parsed page numbers and the raw range text entered for the left and right documents
 * of a by-pages comparison.
 */
using System;

namespace Welletec.Pilot.XpsRender.Compare
{
    public class CompareByPagesEventArgs : EventArgs
    {
        public CompareByPagesEventArgs(int[] leftRange, int[] rightRange, string leftRangeText, string rightRangeText)
        {
            LeftRange = leftRange;
            RightRange = rightRange;
            LeftRangeText = leftRangeText;
            RightRangeText = rightRangeText;
        }

        public int[] LeftRange { get; }
        public int[] RightRange { get; }
        public string LeftRangeText { get; }
        public string RightRangeText { get; }
    }
}
