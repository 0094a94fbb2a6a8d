/*
 * Adds a progress-changed notice and a finish notice to the base progress callbacks.
 */
namespace Welletec.Pilot.ClientCore
{
    public interface IClearCacheProgressListener : IProgressListener
    {
        void InProgressChanged();
        void Finish();
    }
}
