/*
 * Passes a batch of object changes and new file bodies through every extension-provided object
 * change processor, letting each one add its own changes and file bodies. Each processor works on
 * the same growing lists, so later processors see what earlier ones appended. Finally,
 * MergeChanges collapses several changes to one object into a single change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.Services.ChangeProcessorService
{
    public class ChangeProcessor : IChangeProcessor
    {
        private readonly IProjectionsRepository _repository;
        private readonly IExtensionsService _extensionsService;
        private readonly IFileStorage _fileStorage;

        public ChangeProcessor(IProjectionsRepository repository, IExtensionsService extensionsService, IFileStorage fileStorage)
        {
            _repository = repository;
            _extensionsService = extensionsService;
            _fileStorage = fileStorage;
        }

        /// <summary>
        /// If no processor is installed, the inputs come back unchanged with true. If any processor
        /// fails, it returns false at once and the out values still hold the original inputs.
        /// </summary>
        public bool ProcessChanges(IReadOnlyList<INChange> changes, IReadOnlyList<Guid> newFileBodies, out IReadOnlyList<INChange> processedChanges, out IReadOnlyList<Guid> processedNewFileBodies)
        {
            processedChanges = changes;
            processedNewFileBodies = newFileBodies;
            var uploadProcessors = _extensionsService.GetService<IExtensionObjectChangeProcessor>().ToList();
            if (!uploadProcessors.Any())
                return true;
            // The edits go into copies, so the caller's lists are never changed.
            var modifiedChanges = changes.ToList();
            var modifiedNewFileBodies = newFileBodies.ToList();
            var backendModifier = new ModifierBackend(_repository.AsBackend());
            backendModifier.Register(new ProvideChanges(modifiedChanges, modifiedNewFileBodies));
            foreach (var uploadProcessor in uploadProcessors)
            {
                // Each processor gets a fresh modifier tagged with its ExtensionId, so the Changes
                // and NewFileIds read below come from that processor alone.
                var modifier = new NoApplyPluginObjectModifier(
                    new NoApplyModifier(backendModifier),
                    _fileStorage,
                    backendModifier,
                    uploadProcessor.ExtensionId);
                backendModifier.Register(modifier);
                // The list is enumerated after earlier processors appended to it, so each
                // processor also receives the changes the previous ones produced, converted to
                // old/new data objects.
                var processSucceeded = uploadProcessor.ChangeProcessor.ProcessChanges(modifiedChanges.Select(c =>
                    new DataObjectChange(c.Old.ToDataObject(_repository), c.New.ToDataObject(_repository))), modifier);
                if (!processSucceeded)
                    return false;
                modifiedChanges.AddRange(modifier.Changes.Values);
                modifiedNewFileBodies.AddRange(modifier.NewFileIds);
            }
            // Merging runs once after all processors, because an object may now carry the original
            // change plus changes that extensions added.
            processedChanges = MergeChanges(modifiedChanges);
            processedNewFileBodies = modifiedNewFileBodies;
            return true;
        }

        /// <summary>
        /// Groups changes by the new object's Id, keeping groups in first-seen order and single
        /// changes as they are. Each larger group is applied in order to the object's repository
        /// source, or to null if the group's first change has no Old. For example, a creation
        /// followed by an extension's edit of the same Id becomes one creation holding both.
        /// </summary>
        private IReadOnlyList<INChange> MergeChanges(IEnumerable<INChange> changes)
        {
            var list = changes.ToList();
            // An empty list is returned as is; ProcessChanges can reach this with an empty input
            // once an extension is installed.
            if (!list.Any())
                return list;
            if (list.Count == 1)
                return list;
            var grouped = list.GroupBy(c => c.New.Id);
            var merged = new List<INChange>();
            foreach (var group in grouped)
            {
                if (group.Count() == 1)
                {
                    merged.Add(group.Single());
                    continue;
                }

                var oldObject = group.First().Old == null ? null : _repository.GetObject(group.Key).Source;
                var newObject = Change.ApplyTo(oldObject, group);
                // The first non-empty HistoryItemId in the group is kept; the result is Guid.Empty
                // if no change has one.
                var historyActionId = group.Select(c => c.HistoryItemId).FirstOrDefault(id => id != Guid.Empty);
                var mergedChange = DChange.NChange(oldObject, newObject, historyActionId);
                merged.Add(mergedChange);
            }
            return merged;
        }
    }
}
