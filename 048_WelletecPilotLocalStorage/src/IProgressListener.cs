/*
 * Receives progress as count and total integers, plus Finish and Cancel signals.
 */
namespace Welletec.Pilot.LocalStorage
{
    public interface IProgressListener
    {
        void IncrementProgress(int count, int total);
        void Finish();
        void Cancel();
    }
}
