/*
 * Reports through HasChanges whether the implementer holds pending changes.
 */
namespace Welletec.Pilot.Client.Services.UnsavedChangesService
{
    public interface IChangesProvider
    {
        bool HasChanges();
    }
}
