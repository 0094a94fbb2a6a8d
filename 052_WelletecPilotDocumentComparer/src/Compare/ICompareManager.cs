/*
 * Contract for running a comparison between two comparable renders: start and exit compare mode,
 * add or remove documents, save preferences, and expose settings and busy state.
 */
using Welletec.Pilot.XpsRender.Compare;

namespace Welletec.Pilot.DocumentComparer.Compare
{
    public interface ICompareManager : ICompareExecutor
    {
        void StartCompareProcess(IComparableRender xps1, IComparableRender xps2);
        void ExitFromCompareMode();
        void RemoveFromCompare(IComparableRender xpsComparable);
        void AddToCompare(IComparableRender xpsComparable);
        void SavePreferences();
        bool WaitingForDocument();
        ICompareSettings Settings { get; }
        bool IsBusy { get; }
        bool IsInCompare(IComparableRender xpsComparable);
    }
}
