/*
 * Splits a print page interval into runs of consecutive pages that share a paper name, and decides
 * whether such a split applies. IsNeedSplit says yes only when the interval's pages use more than
 * one paper size and each of those sizes has an enabled print rule from the printer master.
 * GetIntervals turns the interval into pairs of range text and the first page of each run, and
 * CreateInterval builds one pair from the pages collected so far.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using Welletec.Pilot.Client.BatchPrinting;
using Welletec.Pilot.XpsRender.Printer;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl
{
    public class FormarIntervalCreator
    {
        public static bool IsNeedSplit(IPrinterMaster printerMaster, IList<PaperSizeEx> paperSizes, int[] currentInterval)
        {
            // Collects the distinct paper sizes of just the pages whose number is in the interval;
            // with zero or one size there is nothing to split.
            var paperSizesSet = new HashSet<PaperSize>(paperSizes.Where(p => currentInterval.Contains(p.PageNumb)).Select(p => p.PaperSize));
            if (paperSizesSet.Count <= 1)
            {
                return false;
            }
            foreach (var paperSizeEx in paperSizesSet)
            {
                var rule = printerMaster.GetEnabledPrintRuleForPaperName(paperSizeEx);
                // One size without an enabled rule is enough to return false for the whole
                // interval.
                if (rule == null || !rule.IsEnabled)
                {
                    return false;
                }
            }

            return true;
        }

        public static IList<Tuple<string, PaperSizeEx>> GetIntervals(IList<PaperSizeEx> pages, int[] currentPageInterval)
        {
            var intervals = new List<Tuple<string, PaperSizeEx>>();

            if (pages == null || currentPageInterval == null)
            {
                return intervals;
            }

            // Works on a copy, so the caller's list is neither filtered nor reordered.
            var pagesInInterval = new List<PaperSizeEx>(pages);
            pagesInInterval.RemoveAll(r => !currentPageInterval.Contains(r.PageNumb));
            pagesInInterval.Sort((x, y) => x.PageNumb.CompareTo(y.PageNumb));

            var current = new List<PaperSizeEx>();
            // Example: pages 1 A4, 2 A4, 3 A3 and 5 A3 with interval {1,2,3,5} give "1-2" (A4),
            // "3" (A3) and "5" (A3); page 5 starts a new run because its gap from 3 is 2. A
            // repeated page number has a gap of 0 and stays in the run.
            foreach (PaperSizeEx pageInterval in pagesInInterval)
            {
                // Groups consecutive pages by paper name, not by the PaperSize instance, so equal names with
                // different objects stay in one run.
                if (!current.Any() || (current.LastOrDefault().PaperSize.PaperName == pageInterval.PaperSize.PaperName
                    && pageInterval.PageNumb - current.LastOrDefault().PageNumb <= 1))
                {
                    current.Add(pageInterval);
                }
                else
                {
                    intervals.Add(CreateInterval(current));
                    current.Clear();
                    current.Add(pageInterval);
                }
            }
            var lastInterval = CreateInterval(current);
            if (lastInterval != null)
            {
                intervals.Add(lastInterval);
            }
              
            return intervals;
        }
        
        private static Tuple<string, PaperSizeEx> CreateInterval(List<PaperSizeEx> current)
        {
            if (current.Count == 0)
            {
                return null;
            }
            int min = current.FirstOrDefault().PageNumb;
            int max = current.LastOrDefault().PageNumb;

            return Tuple.Create(min == max ? min.ToString() : string.Format("{0}-{1}", min, max), current.FirstOrDefault());
        }
    }
}
