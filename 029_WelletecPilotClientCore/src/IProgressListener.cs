/*
 * Progress callbacks: a count out of a total, or a cancellation notice.
 */
namespace Welletec.Pilot.ClientCore
{
    public interface IProgressListener
    {
        void IncrementProgress(int count, int total);
        void Cancel();
    }
}
