/*
 * Declares progress reporting: show, reset with a total, increment with a message and close with a
 * result, plus a cancellation token.
 */
using System.Threading;

namespace Welletec.Pilot.Client.XpsMerger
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
