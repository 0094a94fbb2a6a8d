/*
 * Receives progress updates: a reset to a total, increments by one, by a count or with info text,
 * plus cancellation, info messages and closing the view with a result.
 */
namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    using DataClasses;

    public interface IProgressListener
    {
        void IncrementProgress();
        void IncrementProgress(int count);
        void IncrementProgress(string info);
        void Cancel();
        void SetInfoMessage(string info);
        void ResetProgress(int total);
        bool IsCanceled { get; }
        void CloseView(bool result);
    }
}
