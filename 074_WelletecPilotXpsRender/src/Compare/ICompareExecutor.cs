/*
 * Runs compare actions: ShiftToDifference takes an int shift and returns an int, GoToDifference
 * takes a number, and the rest take no data.
 */
namespace Welletec.Pilot.XpsRender.Compare
{
    public interface ICompareExecutor
    {
        int ShiftToDifference(int shift);
        void RemoveCompareRects();
        void StartAreaCreate();
        void RestartCompare();
        void RemoveCompareByPages();
        void GoToDifference(int number);
        void SynchronizeCompareByPages();
    }
}
