using Welletec.Pilot.Client.Services.UnsavedChangesService;

namespace Welletec.Pilot.Client.UnsavedChangesService
{
    /// <summary>
    /// Collects the parts of the client that may hold unsaved changes and tells whether any does.
    /// </summary>
    public interface IUnsavedChangesService
    {
        bool HasUnsavedChanges();

        void AddChangesProvider(IChangesProvider provider);
    }
}
