/*
 * Adds enable, info and auto flags, a read-only info text, SetInfo taking a CompareResult, and
 * save, reset and restart to the mode flags and commands.
 */
namespace Welletec.Pilot.XpsRender.Compare
{
    public interface ICompareSettings : ICompareMode, ICompareCommands
    {
        bool IsEnabled { get; set; }
        bool IsInfoVisible { get; set; }
        bool IsAutoEnabled { get; set; }
        string InfoText { get; }

        void SetInfo(CompareResult compareResult);
        void Save();
        void Reset();
        void RestartCompare();
    }
}
