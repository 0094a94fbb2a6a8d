/*
 * Progress contract for long operations. It sets or resets a total, and advances by one, by a
 * count or with an info text. It also supports cancellation, through a Canceled event and an
 * IsCanceled flag, and closes its view with a result.
 */
using System;

namespace Welletec.Pilot.Client.Dialogs
{
    public  interface IProgressListener
    {
        event EventHandler Canceled;
        void SetTotal(int total);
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
