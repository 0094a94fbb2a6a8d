/*
 * Adds the commit step to the change-collecting base: Apply sends every dirty change to the
 * backend with the source and merge policy fixed at construction, reports files of permanently
 * deleted objects to the storage provider, then clears collected state and returns the changeset
 * id.
 */
using System;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public class Modifier : ModifierBase, IModifier
    {
        protected readonly IBackend _backend;
        protected readonly ChangesetDataSource _source;
        protected readonly MergeChangePolicy _mergePolicy;

        public Modifier(IBackend backend, ChangesetDataSource source = ChangesetDataSource.Native, MergeChangePolicy mergePolicy = MergeChangePolicy.Deny, bool isMinimalistic = true) : base(backend, isMinimalistic)
        {
            _backend = backend;
            _source = source;
            _mergePolicy = mergePolicy;
        }

        public Guid Apply(Guid? extensionId = null)
        {
            IProvideChanges provider = this;
            var changes = provider.Changes.Values.ToList();
            if (!changes.Any()) throw new InvalidOperationException("There are no changes to apply");

            var changesetId = _backend.Apply(changes, _source, _mergePolicy, extensionId);

            // Runs only after the backend accepts the changes; if Apply throws, the builders and
            // the delete list are kept.
            foreach (var objectIdWithFilesId in _objectsIdsToDelete)
                _fileStorageProvider?.OnDeleted(objectIdWithFilesId.Key, objectIdWithFilesId.Value);

            ClearChanges();
            return changesetId;

        }
    }
}
