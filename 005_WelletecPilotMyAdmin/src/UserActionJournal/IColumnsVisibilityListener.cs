/*
 * Receives a column identifier string together with its new visibility flag.
 */
namespace Welletec.Pilot.MyAdmin.UserActionJournal
{
    public interface IColumnsVisibilityListener
    {
        void OnColumnVisibilityChanged(string columnId, bool isVisible);
    }
}
