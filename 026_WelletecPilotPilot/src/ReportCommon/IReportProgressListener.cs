namespace Welletec.Pilot.ReportCommon
{
    /// <summary>
    /// Told how a report's build goes: each stage with its title and, when known, the number of
    /// steps it takes (without one the stage's progress is indeterminate), then the steps done.
    /// </summary>
    public interface IReportProgressListener
    {
        void BeginStage(string title, int? total = null);
        void AddProgress(int value);
    }
}
