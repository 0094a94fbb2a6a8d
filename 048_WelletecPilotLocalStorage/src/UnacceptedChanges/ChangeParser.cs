/*
 * Sorts a changeset's changes into a distinct set of ChangeType values by comparing each change's
 * old and new object state. Parse clears the shared _result set. For each change it either records
 * Creation when there is no old state, or runs every Handle method in turn, each adding the types
 * it detects. Because _result is a HashSet, a type found by several changes or handlers appears
 * only once. The returned list is a copy of that set, and since the set is an instance field
 * reused by each call, overlapping Parse calls on one instance would share it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UnacceptedChanges
{
    public class ChangeParser
    {
        private readonly HashSet<ChangeType> _result = new HashSet<ChangeType>();
        /// <summary>
        /// The metadata type named "File", or null when the metadata has none. Its Id marks the
        /// children counted as ECM source files.
        /// </summary>
        protected internal INType _projectFileType;

        public ChangeParser(INMetadata metadata)
        {
            _projectFileType = metadata.Types.FirstOrDefault(t => t.Name == "File");
        }

        public List<ChangeType> Parse(DChangesetData changesetData)
        {
            _result.Clear();
            foreach (var change in changesetData.Changes)
            {
                // A new object yields Creation only, and the other handlers are skipped for it,
                // since most of them read change.Old without a null check.
                if (change.Old is null)
                {
                    _result.Add(ChangeType.Creation);
                    continue;
                }

                HandleAttributes(change);
                HandleParent(change);
                HandleEcmSource(change);
                HandleSourceFiles(change);
                HandleAnnotations(change);
                HandleSignatures(change);
                HandleAccess(change);
                HandleAttachment(change);
                HandleFreezing(change);
                HandleDeletion(change);
                HandlePermanentDeletion(change);
                HandleSecretStatus(change);
                HandleSubscription(change);
                HandleGraphicLayer(change);
                HandleFileSnapshot(change);
                HandleChangeWithoutVersion(change);
                HandleLocking(change);
                HandleFiles(change);
            }

            // The list follows the HashSet's enumeration order, not the order in which the types
            // were found.
            return _result.ToList();
        }

        private void HandleFiles(DChange change)
        {
            // Runs only when the current file list differs in content or order while the earlier
            // snapshots stay the same, so files changed without a new version being recorded.
            if (change.Old == null || 
                change.Old.ActualFileSnapshot.Files.SequenceEqual(change.New.ActualFileSnapshot.Files) ||
                !change.Old.PreviousFileSnapshots.SequenceEqual(change.New.PreviousFileSnapshots)) return;
            
            foreach (var newFile in change.New.ActualFileSnapshot.Files)
            {
                // Stops at the first new file missing from the old list, since one hit is enough
                // for the set.
                if (!change.Old.ActualFileSnapshot.Files.Contains(newFile))
                {
                    _result.Add(ChangeType.FileAdding);
                    break;
                }
            }

            foreach (var oldFile in change.Old.ActualFileSnapshot.Files)
            {
                if (!change.New.ActualFileSnapshot.Files.Contains(oldFile))
                {
                    // There is no break here, but the HashSet keeps FileRemoving once however many
                    // files were removed.
                    _result.Add(ChangeType.FileRemoving);
                }
            }

        }

        private void HandleLocking(DChange change)
        {
            if (change.Old == null) return;
            // Any transition to or from LockedToMe or LockedToOther counts, including
            // LockedToOther to LockedToMe.
            if (change.Old.StateInfo.State != change.New.StateInfo.State
                && (change.Old.StateInfo.State == ObjectState.LockedToMe || change.Old.StateInfo.State == ObjectState.LockedToOther || change.New.StateInfo.State == ObjectState.LockedToMe
                    || change.New.StateInfo.State == ObjectState.LockedToOther)) _result.Add(ChangeType.LockingStateChanging);
        }

        private void HandleChangeWithoutVersion(DChange change)
        {
            if (change.Old == null || 
                change.Old.ActualFileSnapshot.Files.SequenceEqual(change.New.ActualFileSnapshot.Files) ||
                !change.Old.PreviousFileSnapshots.SequenceEqual(change.New.PreviousFileSnapshots)) return;

            // These are the files found on only one side. A name present in both differences means
            // the file under that name was replaced. Example: an old a.pdf and a new a.pdf that
            // are not equal as files still share the name, which gives ChangeWithoutVersion.
            var newNames = change.New.ActualFileSnapshot.Files.Except(change.Old.ActualFileSnapshot.Files);
            var oldNames = change.Old.ActualFileSnapshot.Files.Except(change.New.ActualFileSnapshot.Files).ToArray();
            foreach (var name in newNames)
            {
                if (oldNames.Any(x => x.Name == name.Name))  { _result.Add(ChangeType.ChangeWithoutVersion); return; }
            }
        }

        private void HandleFileSnapshot(DChange change)
        {
            if (change.Old != null)
                if (change.Old.PreviousFileSnapshots.Count < change.New.PreviousFileSnapshots.Count) _result.Add(ChangeType.DocumentVersionCreation);
        }

        private void HandleGraphicLayer(DChange change)
        {
            HandleFiles(change, (file) => FileExtensionHelper.IsGraphicLayerElementContentFile(file.Name) || FileExtensionHelper.IsGraphicLayerElementFile(file.Name), ChangeType.GraphicalLayerAdding, ChangeType.GraphicalLayerRemoving);
        }

        private void HandleSubscription(DChange change)
        {
            // SequenceEqual depends on order, so subscribers that were only reordered also count
            // as a Subscription change.
            if (change.Old == null)
            {
                if (change.New.Subscribers.Any()) _result.Add(ChangeType.Subscription);
            }
            else if (!change.Old.Subscribers.SequenceEqual(change.New.Subscribers)) _result.Add(ChangeType.Subscription);
        }

        private void HandleSecretStatus(DChange change)
        {
            if (change.Old is null) return;
            if (change.Old.SecretInfo.IsSecret != change.New.SecretInfo.IsSecret) _result.Add(ChangeType.SecretStatusChanging);
        }

        private void HandleFreezing(DChange change)
        {
            HandleState(change, ObjectState.Frozen, ChangeType.ChangeFreezingState);
        }

        private void HandleDeletion(DChange change)
        {
            HandleState(change, ObjectState.InRecycleBin, ChangeType.Deletion);
        }

        private void HandlePermanentDeletion(DChange change)
        {
            HandleState(change, ObjectState.DeletedPermanently, ChangeType.PermanentDeletion);
        }

        private void HandleState(DChange change, ObjectState state, ChangeType type)
        {
            if (change.Old is null) return;
            // Fires when the state changes into or out of the given state. For Frozen, both Frozen
            // to LockedToMe and LockedToMe to Frozen add the type.
            if (change.Old.StateInfo.State != change.New.StateInfo.State && (change.Old.StateInfo.State == state || change.New.StateInfo.State == state)) _result.Add(type);
        }

        private void HandleAttachment(DChange change)
        {
            // Both directions use Except, so only Child, File or Source relations that appear on
            // one side alone count.
            if (change.New.Relations.Except(change.Old.Relations).Any(x => x.Type == RelationType.Child || x.Type == RelationType.File || x.Type == RelationType.Source)) _result.Add(ChangeType.AttachmentAdding);
            if (change.Old.Relations.Except(change.New.Relations).Any(x => x.Type == RelationType.Child || x.Type == RelationType.File || x.Type == RelationType.Source)) _result.Add(ChangeType.AttachmentRemoving);
        }

        private void HandleAccess(DChange change)
        {
            if (change.Old == null || change.Old.Access.SequenceEqual(change.New.Access)) return;
            // Once the ordered comparison has failed, a pure reordering leaves both set
            // differences empty and adds nothing.
            if (change.New.Access.Except(change.Old.Access).Any() || change.Old.Access.Except(change.New.Access).Any()) _result.Add(ChangeType.AccessChanging);
        }

        private void HandleAnnotations(DChange change)
        {
            HandleFiles(change, (file) => FileExtensionHelper.IsAnnotationFile(file.Name), ChangeType.AnnotationAdding, ChangeType.AnnotationRemoving);
        }

        private void HandleSignatures(DChange change)
        {
            // Only additions are reported. The check runs against the new file list, even when it
            // is applied to old files.
            HandleFiles(change, (file) => FileExtensionHelper.IsAnyDigitalSignatureFile(file, change.New.ActualFileSnapshot.Files), ChangeType.Signing);
        }

        private void HandleFiles(DChange change, Func<INFile, bool> fileCheckingMethod, ChangeType typeAdding, ChangeType? typeRemoving = null)
        {
            // The predicate selects the files of interest on each side. With no old state, every
            // matching new file counts as added.
            var newFiles = change.New.ActualFileSnapshot.Files.Where(x => fileCheckingMethod(x)).ToList();
            List<DFile> filesAdding;

            if (change.Old != null)
            {
                var oldAnnotations = change.Old.ActualFileSnapshot.Files.Where(x => fileCheckingMethod(x)).ToList();
                    
                filesAdding = newFiles.Except(oldAnnotations).ToList();

                if (typeRemoving != null)
                    if (oldAnnotations.Except(newFiles).Any()) _result.Add(typeRemoving.Value);
            }
            else
                filesAdding = newFiles;

            if (filesAdding.Any()) _result.Add(typeAdding);
        }

        private void HandleEcmSource(DChange change)
        {
            List<DChild> addingSources;
            var newChildren = change.New.Children;

            if (change.Old != null)
            {
                var oldChildren = change.Old.Children;
                // These are children present only in the new list or only in the old one. A child
                // counts as a source file when its TypeId equals the File type's Id, and one match
                // on each side is enough.
                addingSources = newChildren.Except(oldChildren).ToList();

                var removingSources = oldChildren.Except(newChildren);
                foreach (var removingSource in removingSources)
                {
                    if (removingSource.TypeId == _projectFileType.Id)
                    {
                        _result.Add(ChangeType.EcmSourceFileRemoving);
                        break;
                    }
                }
            }
            else
                addingSources = newChildren;

            foreach (var addingSource in addingSources)
            {
                if (addingSource.TypeId == _projectFileType.Id)
                {
                    _result.Add(ChangeType.EcmSourceFileAdding);
                    break;
                }
            }
        }

        private void HandleSourceFiles(DChange change)
        {
            // Same pattern as HandleAttachment, applied to AttachedFrom relations.
            if (change.New.Relations.Except(change.Old.Relations).Any(x => x.Type == RelationType.AttachedFrom)) _result.Add(ChangeType.SourceFileAdding);
            if (change.Old.Relations.Except(change.New.Relations).Any(x => x.Type == RelationType.AttachedFrom)) _result.Add(ChangeType.SourceFileRemoving);
        }

        private void HandleParent(DChange change)
        {
            // Any ParentId difference counts as Moving, whatever the new parent is.
            if (change.Old.ParentId != change.New.ParentId) _result.Add(ChangeType.Moving);
        }

        private void HandleAttributes(DChange change)
        {
            // Keys present only in the new attributes add AttributeAdding, and keys present only
            // in the old add AttributeRemoving.
            foreach (var attribute in change.New.Attributes)
            {
                if (!change.Old.Attributes.ContainsKey(attribute.Key))
                    _result.Add(ChangeType.AttributeAdding);
            }

            foreach (var attribute in change.Old.Attributes)
            {
                if (!change.New.Attributes.ContainsKey(attribute.Key))
                    _result.Add(ChangeType.AttributeRemoving);
            }

            foreach (var attribute in change.Old.Attributes)
            {
                // A key present on both sides with values that are not Equal adds
                // AttributeChanging. Equals is called on the old value.
                if (change.New.Attributes.ContainsKey(attribute.Key) && !attribute.Value.Equals(change.New.Attributes[attribute.Key])) _result.Add(ChangeType.AttributeChanging);
            }
        }
    }
}
