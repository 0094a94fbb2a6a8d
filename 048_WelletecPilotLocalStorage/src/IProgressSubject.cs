/*
 * Task that can be started and stopped, with an InProgress flag and progress listeners added and
 * removed by Subscribe and Unsubscribe.
 */
namespace Welletec.Pilot.LocalStorage
{
    public interface IProgressSubject
    {
        bool InProgress { get; }
        void Subscribe(IProgressListener progressListener);
        void Unsubscribe(IProgressListener progressListener);
        void Start();
        void Stop();
    }
}
