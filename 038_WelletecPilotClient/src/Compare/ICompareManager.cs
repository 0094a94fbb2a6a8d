/*
 * Declares a comparison session over two comparable renders. It covers starting and leaving
 * compare mode, adding or removing documents, saving preferences, and reporting busy state,
 * settings, membership and whether a document is awaited.
 */
using Welletec.Pilot.DocumentComparer;
using Welletec.Pilot.XpsRender.Compare;

namespace Welletec.Pilot.Client.Compare
{
    public interface ICompareManager : ICompareExecutor
    {
        void StartCompareProcess(IComparableRender xps1, IComparableRender xps2);
        void ExitFromCompareMode();

        void RemoveFromCompare(IComparableRender xpsComparable);
        void AddToCompare(IComparableRender xpsComparable);
        void SavePreferences();

        bool WaitingForDocument();
        bool IsInCompare(IComparableRender xpsComparable);

        bool IsBusy { get; }
        ICompareSettings Settings { get; }
    }
}
