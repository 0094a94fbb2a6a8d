/*
 * Lets installed extensions inspect and extend a batch of object changes before it is applied,
 * then tells change handlers about the applied changes. ProcessChangesInline runs each change
 * processor in turn against a working copy of the batch. Each processor gets a modifier that
 * records the new changes it asks for without applying them, and those changes are added to the
 * working batch that later processors see. The grown batch is then merged so that each object ends
 * up with one change. PostProcessChanges is the separate step that passes applied changes to the
 * handlers in order.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.LocalStorage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Client.Services.ChangeProcessorService
{
    /// <summary>
    /// Holds only its injected services, so any batch state lives in local variables of each call.
    /// </summary>
    public class SdkChangeProcessor : Welletec.Pilot.ProjectionsRepository.IChangeProcessor
    {
        private readonly IExtensionsService _extensionsService;
        private readonly IFileStorage _fileStorage;
        private readonly IContextThreadDispatcher _dispatcher;

        public SdkChangeProcessor(IExtensionsService extensionsService, IFileStorage fileStorage, IContextThreadDispatcher dispatcher)
        {
            _extensionsService = extensionsService;
            _fileStorage = fileStorage;
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// Returns false as soon as any processor rejects the batch, and then leaves
        /// processedChanges as the input list; returns true with the merged batch once every
        /// processor has accepted it.
        /// </summary>
        public bool ProcessChangesInline(IProjectionsRepository repository, IReadOnlyList<INChange> changes, out IReadOnlyList<INChange> processedChanges)
        {
            // Assigned first so that every early return hands back the untouched input.
            processedChanges = changes;

            var processors = _extensionsService.GetService<IExtensionObjectChangeProcessor>().ToList();
            if (!processors.Any())
            {
                return true;
            }

            // A copy is taken so that appending processor changes never changes the caller's list.
            var changesList = changes.ToList();

            var backend = new ModifierBackend(repository.AsBackend());
            backend.Register(new ProvideChanges(changesList));

            foreach (var changeProcessor in processors)
            {
                // Each processor gets its own recording modifier tagged with its extension id, and
                // that modifier is registered on the shared backend before the processor runs.
                var wrapper = new NoApplyPluginObjectModifier(new NoApplyModifier(backend), _fileStorage, backend, changeProcessor.ExtensionId);
                backend.Register(wrapper);

                // Select is lazy, so the changes are converted when the processor enumerates them
                // and include those appended by earlier processors.
                var dataObjectChanges = changesList.Select(c =>
                {
                    if (c.Old == null)
                    {
                        return new DataObjectChange(null, c.New.ToDataObject(repository, _dispatcher));
                    }

                    // For an edit, the starting object is read from the repository by id and the
                    // change is applied to it, instead of using the change's own Old snapshot.
                    var oldObject = repository.GetObject(c.New.Id).Source;
                    var newObject = oldObject.ApplyTo(c);

                    return new DataObjectChange(oldObject.ToDataObject(repository, _dispatcher), newObject.ToDataObject(repository, _dispatcher));
                });

                if (!changeProcessor.ChangeProcessor.ProcessChanges(dataObjectChanges, wrapper))
                {
                    return false;
                }

                // Example: with an input batch of 2 changes, if processor one adds 1 change,
                // processor two is given 3.
                changesList.AddRange(wrapper.Changes.Values);
            }

            // Merging runs only after every processor has accepted the batch.
            processedChanges = MergeChanges(changesList, repository);

            return true;
        }

        public void PostProcessChanges(IProjectionsRepository repository, IReadOnlyList<INChange> changes)
        {
            // With no handlers installed, the changes are never converted.
            var handlers = _extensionsService.GetService<IObjectChangeHandler>().ToList();
            if (!handlers.Any())
            {
                return;
            }

            // The conversion happens once and the same list is passed to each handler in the order
            // the service returns them.
            var dataObjectChanges = changes.Select(c => { return new DataObjectChange(c.Old.ToDataObject(repository, _dispatcher), c.New.ToDataObject(repository, _dispatcher)); }).ToList();
            foreach (var processor in handlers)
            {
                processor.OnChanged(dataObjectChanges);
            }
        }
        
        /// <summary>
        /// Collapses several changes to the same object into one change each. An empty or single
        /// change list is returned as it is.
        /// </summary>
        private IReadOnlyList<INChange> MergeChanges(IEnumerable<INChange> changes, IProjectionsRepository repository)
        {
            var changesList = changes.ToList();
            if (!changesList.Any())
            {
                return changesList;
            }

            if (changesList.Count == 1)
            {
                return changesList;
            }

            // Groups are keyed by the id of the new state, so changes to the same object end up
            // together whatever their position in the list.
            var changesById = changesList.GroupBy(c => c.New.Id);

            var finalChanges = new List<INChange>();

            foreach (var changeSet in changesById)
            {
                if (changeSet.Count() == 1)
                {
                    finalChanges.Add(changeSet.Single());
                    continue;
                }

                // If the group's first change has no Old snapshot, merging starts from null
                // instead of the repository object.
                var oldObject = changeSet.First().Old == null ? null : repository.GetObject(changeSet.Key).Source;
                // Example: changes A1, B1 and A2 give two results, B1 as it is and one change for
                // A built by applying A1 and A2 to the starting object.
                var newObject = oldObject.ApplyTo(changeSet);

                // The first non-empty history item id in the group is kept; if none is set, the
                // result is Guid.Empty.
                var historyItemId = changeSet.Select(c => c.HistoryItemId).FirstOrDefault(id => id != Guid.Empty);

                var change = DChange.NChange(oldObject, newObject, historyItemId);

                finalChanges.Add(change);
            }

            return finalChanges;
        }
    }
}
