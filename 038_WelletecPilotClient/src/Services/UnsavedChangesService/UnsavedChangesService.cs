/*
 * Collects change providers and reports whether any of them currently has unsaved changes.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.UnsavedChangesService;

namespace Welletec.Pilot.Client.Services.UnsavedChangesService
{
    class UnsavedChangesService : IUnsavedChangesService
    {
        private readonly List<IChangesProvider> _providers = new List<IChangesProvider>();

        public bool HasUnsavedChanges()
        {
            // Any stops at the first provider that reports changes. With no providers registered
            // the result is false.
            return _providers.Any(x => x.HasChanges());
        }

        public void AddChangesProvider(IChangesProvider provider)
        {
            // The same provider may be added twice. Nothing is ever removed.
            _providers.Add(provider);
        } 
    }
}
