/*
 * Reports the progress of a long operation: ShowProgress opens the display, ResetProgress sets the
 * total, IncrementProgress adds steps, CloseProgress passes a result, and the token lets work
 * observe cancellation.
 */
using System.Threading;

namespace Welletec.Pilot.XpsRender.Merger
{
    public interface IProgressHandler
    {
        void IncrementProgress(string info);
        void CloseProgress(bool result);

        void ResetProgress(int total);

        void ShowProgress(string info, string title, string process, bool showProgressText);
        CancellationToken CancellationToken { get; }
    }
}
