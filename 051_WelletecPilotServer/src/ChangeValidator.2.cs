/*
 * Checks a batch of object changes, each holding an old and a new state of one object, before the
 * server accepts them, and throws ChangeObjectException (in one case PilotServerException) at the
 * first rule broken. ValidateIntegrityAsync covers the structure of the batch: types, parent and
 * child links, relations, files, signatures, object states and secrecy. ValidateAccessAsync covers
 * the acting person's rights: the security service's verdict, attribute edits, state transitions,
 * frozen objects and permanent deletion. Both public methods index the batch by the new object's
 * Id, so checks can resolve linked objects against sibling changes. A ChangeObjectException thrown
 * without an extension id is re-thrown carrying the caller's changesExtensionId.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Extensions;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Holds its services for its lifetime; its validation methods keep no state between calls, and
    /// everything about one batch comes in as arguments.
    /// </summary>
    class ChangeValidator
    {
        private readonly IObjectSecurity _objectSecurity;
        private readonly IObjectLoader _objectLoader;
        private readonly IMetadataStorage _metadataStorage;
        /// <summary>
        /// When true, ValidateChangeAsync requires a newly created object's CreatorId to equal the
        /// acting person's Id; when false, any creator is accepted.
        /// </summary>
        private readonly bool _validateCreator;
        /// <summary>
        /// Built once in the constructor from _metadataStorage.Metadata and then reused;
        /// ValidateDeletePermanently asks it whether a non-admin may permanently delete an object.
        /// </summary>
        private readonly ChangeValidatorExclusions _changeValidatorExclusions;

        public ChangeValidator(IObjectSecurity objectSecurity, IObjectLoader objectLoader, IMetadataStorage metadataStorage, bool validateCreator)
        {
            _objectSecurity = objectSecurity;
            _objectLoader = objectLoader;
            _metadataStorage = metadataStorage;
            _validateCreator = validateCreator;
            _changeValidatorExclusions = new ChangeValidatorExclusions(_metadataStorage.Metadata);
        }

        /// <summary>
        /// Runs the structural checks in a fixed order and stops at the first one that throws.
        /// Changes where Comparer.AreEqual reports old and new as equal are skipped entirely.
        /// Because the batch is indexed first, a check on one change can see the new state of any
        /// other object in the same changeset, such as a parent that drops a child in the same
        /// batch.
        /// </summary>
        public async Task ValidateIntegrityAsync(IEnumerable<INChange> changes, INPerson person, Guid changesetIdentity, Guid? changesExtensionId = null)
        {
            try
            {
                // ToDictionary throws ArgumentException if two changes share the same New.Id, so a
                // batch can hold at most one change per object.
                var changesById = changes.ToDictionary(x => x.New.Id);
                foreach (var change in changesById.Values)
                {
                    if (!Comparer.AreEqual(change.Old, change.New))
                    {
                        ValidateCreationObjectType(change, changesetIdentity);
                        ValidateAccessRecords(change, person, changesetIdentity);
                        ValidateDeletedObjectChanges(change, person, changesById, changesetIdentity);
                        await ValidateChildrenAsync(change, changesById, changesetIdentity);
                        await ValidateParentAsync(change, changesById, changesetIdentity);
                        await ValidateRelationsAsync(change, changesById, changesetIdentity);
                        ValidateSignatures(change, changesetIdentity);
                        ValidateSnapshots(change, person, changesetIdentity);
                        ValidateFiles(change, changesetIdentity, _metadataStorage);
                        ValidateProjectItems(change, changesetIdentity);
                        ValidateLockInfo(change, person, changesetIdentity);
                        ValidateObjectState(change, changesetIdentity);
                        ValidateSystemObjectChange(change, changesetIdentity);
                        ValidateRevisionState(change, person, changesetIdentity);
                        await ValidateInheritedAccessAsync(change, changesById, changesetIdentity);
                        await ValidateChangeAsync(person, change, changesById, changesetIdentity);
                    }
                }
            }
            catch (ChangeObjectException e) when (changesExtensionId.HasValue && !e.ChangesExtensionId.HasValue)
            {
                throw new ChangeObjectException(e, changesExtensionId);
            }
        }

        /// <summary>
        /// Permission checks for every change in the batch, including changes whose old and new
        /// states are equal. Each change's stored object is loaded fresh from _objectLoader and
        /// handed to the security service together with the whole batch and the organisation units.
        /// The same extension-id rewrap as in ValidateIntegrityAsync applies.
        /// </summary>
        public async Task ValidateAccessAsync(IReadOnlyCollection<INChange> changes, INPerson person, Guid changesetIdentity, IReadOnlyDictionary<int, INOrganisationUnit> organizationUnits,
            Guid? changesExtensionId = null)
        {
            try
            {
                var changesById = changes.ToDictionary(x => x.New.Id);
                foreach (var change in changes)
                {
                    var storedObj = await _objectLoader.LoadObjectAsync(change.New.Id);
                    // Runs before the attribute, state, frozen and delete checks, so a change the
                    // security service refuses is reported as an access error before any finer
                    // rule is considered.
                    await ValidateAccessAsync(person, change, storedObj, changesetIdentity, changesById, organizationUnits);
                    ValidateAttributeAccess(change, person, changesetIdentity);
                    ValidateState(change, person, changesetIdentity);
                    ValidateFrozenState(change, changesetIdentity, person);
                    ValidateDeletePermanently(change, person, changesetIdentity);
                }
            }
            catch (ChangeObjectException e) when (changesExtensionId.HasValue && !e.ChangesExtensionId.HasValue)
            {
                throw new ChangeObjectException(e, changesExtensionId);
            }
        }

        /// <summary>
        /// Only acts when the change is a permanent deletion. The actor must be an admin or be
        /// allowed by the exclusions, and the object must already exist. For example, an object
        /// created and permanently deleted in one change has Old null and is rejected.
        /// </summary>
        private void ValidateDeletePermanently(INChange change, INPerson person, Guid changesetIdentity)
        {
            if (change.IsObjectPermanentlyDeleting())
            {
                if (!person.IsAdmin && !_changeValidatorExclusions.IsPermanentDeleteAllowed(person, change))
                {
                    throw new ChangeObjectException("You do not have permission to delete this object", change.New.Id, changesetIdentity, ChangeObjectErrorKind.Access);
                }

                if (change.Old == null)
                {
                    throw new ChangeObjectException("Attempt to permanently delete created in the same change object", change.New.Id, changesetIdentity);
                }
            }
        }

        /// <summary>
        /// Applies only to creations, where Old is null. The new TypeId must be in the types cache
        /// and not marked deleted, and the new Id must not be Guid.Empty.
        /// </summary>
        private void ValidateCreationObjectType(INChange change, Guid changesetIdentity)
        {
            if (change.Old != null)
                return;

            if (!_metadataStorage.TypesCache.Types.TryGetValue(change.New.TypeId, out var type))
            {
                throw new ChangeObjectException($"Unknown type {change.New.TypeId}", changesetIdentity);
            }
            if (type.IsDeleted)
            {
                throw new ChangeObjectException($"Forbidden to create object of deleted type id: {change.New.TypeId}", changesetIdentity);
            }
            if (change.New.Id == Guid.Empty)
            {
                throw new ChangeObjectException("DObject.Id can not be Guid.Empty", changesetIdentity);
            }
        }

        /// <summary>
        /// Checks every attribute of kind state on the object's type. A missing old object counts
        /// as the none state, so creating an object with state S needs a transition from none to S.
        /// At least one transition must lead to the new state, and at least one of those
        /// transitions must be available to the person.
        /// </summary>
        private void ValidateState(INChange change, INPerson person, Guid changesetIdentity)
        {
            if (!_metadataStorage.TypesCache.Types.TryGetValue(change.New.TypeId, out var type))
            {
                throw new ChangeObjectException($"Unknown type {change.New.TypeId}", changesetIdentity);
            }
            var attributes = type.Attributes.Where(x => x.Type == MAttrType.state).ToList();
            foreach (var attr in attributes)
            {
                // When the object is new, Old is null and the fallback NONE_STATE_ID makes the
                // creation look like a move out of the none state.
                var oldValue = change.Old?.Attributes.GetStateValue(attr.Name) ?? SystemStates.NONE_STATE_ID;
                var newValue = change.New.Attributes.GetStateValue(attr.Name);
                if (oldValue == newValue)
                    continue;

                var oldStateName = _metadataStorage.Metadata.UserStates.FirstOrDefault(x => x.Id == oldValue)?.Name;
                var newStateName = _metadataStorage.Metadata.UserStates.FirstOrDefault(x => x.Id == newValue)?.Name;
                // The loader gets a delegate rather than the metadata itself, so it reads
                // _metadataStorage.Metadata when it needs it. A new loader and TransitionManager
                // are built for each changed state attribute.
                var dataLoader = new MetadataStateDataLoader( () => _metadataStorage.Metadata);
                var transitionManager = new TransitionManager(dataLoader);

                var transitions = transitionManager.GetAllTransitions(oldValue, attr).Where(t => t.StateTo == newValue).ToList();
                if (!transitions.Any())
                {
                    throw new ChangeObjectException($"There is no transition from state {oldStateName} to {newStateName} for type {type.Name}", change.New.Id, changesetIdentity);
                }
                // Availability is judged on the attributes as they were before the change, or on
                // the new attributes when the object is being created and has no old ones.
                var attributes2 = change.Old == null ? change.New.Attributes : change.Old.Attributes;
                
                // Throws only when every matching transition is unavailable; one available
                // transition is enough to allow the change.
                if (transitions.All(t => !transitionManager.IsTransitionAvailable(t, attributes2, person)))
                {
                    throw new ChangeObjectException($"You have no permissions for transition from state {oldStateName} to {newStateName} for type {type.Name}", 
                                                     change.New.Id, changesetIdentity);
                }
            }
        }

        /// <summary>
        /// Applies the type's state machine to the states of snapshot files whose names are XPS or
        /// PDF alike. Each new file is matched to an old one by both file Id and snapshot creation
        /// time. An unmatched file starts from the none state, and any change of state needs a
        /// transition that exists and is available to the person.
        /// </summary>
        private void ValidateRevisionState(INChange change, INPerson person, Guid changesetIdentity)
        {
            if (!_metadataStorage.TypesCache.Types.TryGetValue(change.New.TypeId, out var type))
            {
                throw new ChangeObjectException($"Unknown type {change.New.TypeId}", changesetIdentity);
            }
            // Each entry pairs a snapshot's creation time with a file in it; the same file Id can
            // appear in several snapshots with different times.
            var newXpsOrPdfFiles = change.New.GetSnapshotsFiles().Where(f => FileExtensionHelper.IsXpsOrPdfAlike(f.Item2.Name)).ToList();

            var dataLoader = new MetadataStateDataLoader(() => _metadataStorage.Metadata);
            var transitionManager = new TransitionManager(dataLoader);
            var oldXpsOrPdfFiles = change.Old == null ?
                                      new List<(DateTime, INFile)>() :
                                      change.Old.GetSnapshotsFiles().Where(f => FileExtensionHelper.IsXpsOrPdfAlike(f.Item2.Name)).ToList();
            foreach (var (created, newF) in newXpsOrPdfFiles)
            {
                var newStateValue = newF.StateId;
                // When nothing matches, FirstOrDefault yields a default tuple whose Item2 is null,
                // which the next line turns into NONE_STATE_ID.
                var oldFile = oldXpsOrPdfFiles.FirstOrDefault(x => x.Item2.Id == newF.Id && x.Item1 == created);
                var oldStateValue = oldFile.Item2?.StateId ?? SystemStates.NONE_STATE_ID;
                if (oldStateValue == newStateValue)
                    continue;

                var oldStateName = _metadataStorage.Metadata.UserStates.FirstOrDefault(x => x.Id == oldStateValue)?.Name;
                var newStateName = _metadataStorage.Metadata.UserStates.FirstOrDefault(x => x.Id == newStateValue)?.Name;

                // A file state change on a type with no state machine id is rejected outright,
                // before any transition lookup.
                if (type.StateMachineId == Guid.Empty)
                {
                    throw new ChangeObjectException($"The state machine is not set for type {type.Name} to execute transition from state {oldStateName} to {newStateName} for file {newF.Name}", 
                                                    change.New.Id, changesetIdentity);
                }
                var transitions = transitionManager.GetAllTransitions(oldStateValue, type.StateMachineId).Where(t => t.StateTo == newStateValue).ToList();
                if (!transitions.Any())
                {
                    throw new ChangeObjectException($"There is no transition from state {oldStateName} to {newStateName} for type {type.Name} and file {newF.Name}", 
                                                    change.New.Id, changesetIdentity);
                }
                
                // Unlike ValidateState, no attributes are passed here, so availability depends
                // only on the transition and the person.
                if (transitions.All(t => !transitionManager.IsTransitionAvailable(t, null, person)))
                {
                    throw new ChangeObjectException($"You have no permissions for transition from state {oldStateName} to {newStateName} for type {type.Name} and file {newF.Name}",
                                                    change.New.Id, changesetIdentity);
                }
            }
        }

        /// <summary>
        /// Looks only at access records that are new in this change; for a created object that is
        /// all of them. A record that names this object as its inheritance source must be owned by
        /// one of the acting person's positions. Records inherited from elsewhere are not checked
        /// here.
        /// </summary>
        private static void ValidateAccessRecords(INChange change, INPerson person, Guid changesetIdentity)
        {
            var accessList = change.Old == null ? change.New.Access : change.New.Access.Except(change.Old.Access);
            foreach (var record in accessList)
            {
                if (person.Positions.All(x => x != record.RecordOwnerPosition) && record.InheritanceSource == change.New.Id)
                {
                    throw new ChangeObjectException($"[{change.New.Id}] Access.RecordOwnerPosition can not be different from change creators position", change.New.Id,
                        changesetIdentity);
                }
            }
        }

        /// <summary>
        /// Guards earlier file snapshots against losing files. Only snapshots whose Created time
        /// already existed are compared, so newly added snapshots pass. When files disappear from
        /// one, a non-admin may remove only files with a system extension, and any removal requires
        /// a history item on the change.
        /// </summary>
        private static void ValidateSnapshots(INChange change, INPerson person, Guid changesetIdentity)
        {
            if (change.Old == null)
                return;
            // Keyed by snapshot creation time; two old snapshots with the same Created value would
            // make ToDictionary throw.
            var oldSnapshotFiles = change.Old.PreviousFileSnapshots.ToDictionary(s => s.Created, s => new HashSet<Guid>(s.Files.Select(f => f.Id)));

            if (!oldSnapshotFiles.Any())
                return;
            
            foreach (var snapshot in change.New.PreviousFileSnapshots)
            {
                if (oldSnapshotFiles.TryGetValue(snapshot.Created, out var oldFileIds))
                {
                    var removedFileIds = oldFileIds.Except(snapshot.Files.Select(f => f.Id)).ToList();

                    if (!removedFileIds.Any())
                        continue;
                    
                    // The system-extension exemption is gathered from the files of all old
                    // snapshots, not only the snapshot being compared.
                    var systemExtFiles = change.Old.PreviousFileSnapshots.SelectMany(x => x.Files)
                                                                   .Where(f => f.Name.IsFileWithSysExt())
                                                                   .Select(y => y.Id)
                                                                   .ToList();
                    // Example: old snapshot {a, b}, new {a}. If b's name has a system extension,
                    // the person need not be an admin, but the history item is still required on
                    // the next check.
                    if (removedFileIds.Except(systemExtFiles).Any() && !person.IsAdmin)
                    {
                        throw new ChangeObjectException("You do not have permission to replace file in the snapshot", change.New.Id, changesetIdentity);
                    }

                    if (change.HistoryItemId == Guid.Empty)
                    {
                        throw new ChangeObjectException("File replacement in the snapshot is not allowed without the history item", change.New.Id, changesetIdentity);
                    }
                }
            }
        }

        /// <summary>
        /// Rejects a change that introduces duplicate document names and enforces the type's file
        /// size and extension rule on files added to the actual snapshot. Duplicates that already
        /// existed in the old object are tolerated. Size limits apply only to files not present in
        /// the old actual snapshot.
        /// </summary>
        private static void ValidateFiles(INChange change, Guid changesetIdentity, IMetadataStorage metadataStorage)
        {
            var oldHasDuplicateFiles = change.Old != null && HasDuplicateFiles(change.Old);
            var newHasDuplicateFiles = HasDuplicateFiles(change.New);
            // Example: an old object that already had two "spec.pdf" files may still be saved with
            // them; an object that had none may not gain a second one.
            if (!oldHasDuplicateFiles && newHasDuplicateFiles)
            {
                throw new ChangeObjectException("File with the same name already exists", change.New.Id, changesetIdentity);
            }

            var typeId = change.New.TypeId;
            // If the type is not in the cache, or it has no file size rule, or that rule is empty,
            // no file is limited.
            if (metadataStorage.TypesCache.Types.TryGetValue(typeId, out var type))
            {
                var rule = type.ParsedConfiguration().FileSizeLimitConfiguration;
                if (rule == null || rule.IsEmpty)
                    return;

                var oldFiles = change.Old?.ActualFileSnapshot?.Files ?? Enumerable.Empty<INFile>();
                var newFiles = change.New.ActualFileSnapshot.Files.Except(oldFiles).ToList();
                foreach (var file in newFiles)
                {
                    // Path.GetExtension keeps the leading dot, so "plan.dwg" yields ".dwg", and
                    // the error reads ".dwg files are not allowed".
                    var fileExt = Path.GetExtension(file.Name);
                    var allowanceResult = rule.CheckFileAllowance(fileExt, file.Size);
                    if (allowanceResult == FileAllowanceResult.Restricted)
                    {
                        throw new ChangeObjectException(fileExt + " files are not allowed", changesetIdentity);
                    }
                    if (allowanceResult == FileAllowanceResult.SizeExceeded)
                    {
                        throw new ChangeObjectException("Size limit for " + fileExt + " file exceeded", changesetIdentity);
                    }
                }
            }
        }

        /// <summary>
        /// True if any snapshot, actual or previous, holds two files with the same name among those
        /// IsSupportedDocument accepts. Names are compared with string equality. Example: ["a.pdf",
        /// "a.pdf", "b.bin"] with only pdf supported gives 2 names but 1 distinct, so the result is
        /// true.
        /// </summary>
        private static bool HasDuplicateFiles(INObject obj)
        {
            return obj.AllSnapshots().Any(s =>
            {
                var names = s.Files.Select(x => x.Name).Where(FileExtensionHelper.IsSupportedDocument).ToList();
                return names.Count != names.Distinct().Count();
            });
        }

        /// <summary>
        /// Runs last in the integrity sequence. It checks the creator (when enabled) and that a
        /// type id was given for new objects, forbids an object being its own parent, and requires
        /// a non-empty parent to resolve through GetActualObjectAsync with the batch's changes. The
        /// parent lookup is skipped for permanently deleted objects.
        /// </summary>
        private async Task ValidateChangeAsync(INPerson person, INChange change, IDictionary<Guid, INChange> changeList, Guid changesetIdentity)
        {
            if (_validateCreator && change.Old == null && change.New.CreatorId != person.Id)
            {
                throw new ChangeObjectException("Creator is not the same as current user", changesetIdentity);
            }
            if (change.Old == null && change.New.TypeId == 0)
            {
                throw new ChangeObjectException("Object type must be specified", changesetIdentity);
            }
            if (change.New.ParentId == change.New.Id)
            {
                throw new ChangeObjectException("Object can not be moved to itself", change.New.Id, changesetIdentity);
            }
            if (!change.IsObjectPermanentlyDeleted() && change.New.ParentId != Guid.Empty)
            {
                var newParent = await _objectLoader.GetActualObjectAsync(change.New.ParentId, changeList);
                if (newParent == null)
                {
                    throw new ChangeObjectException($"Parent object is not found {change.New.ParentId}", change.New.Id, changesetIdentity, ChangeObjectErrorKind.NotFound);
                }
            }
        }

        /// <summary>
        /// Asks the security service whether the person may make this change to the stored object.
        /// The first tuple item is the verdict; the second is used as the reason text in the Access
        /// error.
        /// </summary>
        private async Task ValidateAccessAsync(INPerson person, INChange change, INObject storedObj, Guid changesetIdentity, IReadOnlyDictionary<Guid, INChange> changesById,
            IReadOnlyDictionary<int, INOrganisationUnit> organizationUnits)
        {
            var res = await _objectSecurity.DemandChangeAsync(storedObj, change, AccessSubject.ByPerson(person), changesById, organizationUnits);
            if (!res.Item1)
            {
                throw new ChangeObjectException($"[{change.New.Id}] Change is not allowed: {res.Item2}", change.New.Id, changesetIdentity, ChangeObjectErrorKind.Access);
            }
        }

        /// <summary>
        /// Checks the children that were added and removed, comparing by DChild equality. An added
        /// child needs a non-empty id, must not be the object itself, and must resolve. Its type id
        /// must match the DChild entry, and it must not be in the recycle bin or deleted.
        /// </summary>
        private async Task ValidateChildrenAsync(INChange change, IDictionary<Guid, INChange> changes, Guid changesetIdentity)
        {
            var oldChildren = change.Old == null ? new List<DChild>() : new List<DChild>(change.Old.Children);
            var newChildren = change.New.Children;
            var added = newChildren.Except(oldChildren);
            foreach (var addedChild in added)
            {
                if (addedChild.ObjectId == Guid.Empty)
                {
                    throw new ChangeObjectException("DChild.ObjectId can not be Guid.Empty", change.New.Id, changesetIdentity);
                }
                if (addedChild.ObjectId == change.New.Id)
                {
                    throw new ChangeObjectException("DObject.Children can not contain the object itself", change.New.Id, changesetIdentity);
                }
                var child = await _objectLoader.GetActualObjectAsync(addedChild.ObjectId, changes);
                if (child == null)
                {
                    throw new ChangeObjectException("Child object not found", change.New.Id, changesetIdentity);
                }
                if (child.Context.Contains(addedChild.ObjectId))
                {
                    throw new ChangeObjectException("DObject.Children recursion is not allowed", change.New.Id, changesetIdentity);
                }
                if (child.TypeId != addedChild.TypeId)
                {
                    throw new ChangeObjectException("DChild.TypeId is not correct", change.New.Id, changesetIdentity);
                }

                if (child.StateInfo.State == ObjectState.InRecycleBin || child.StateInfo.State == ObjectState.Deleted)
                {
                    throw new ChangeObjectException("Unable to add deleted object into the child list", change.New.Id, changesetIdentity);
                }
            }

            // A child may only leave the list if it resolves and no longer points back here as a
            // Normal object. Removing a child that still has ParentId equal to this object and
            // Normal state throws PilotServerException, which the public methods do not rewrap.
            var deleted = oldChildren.Except(newChildren);
            foreach (var deletedChild in deleted)
            {
                var child = await _objectLoader.GetActualObjectAsync(deletedChild.ObjectId, changes);
                if (child == null || child.StateInfo.State == ObjectState.Normal && child.ParentId == change.New.Id)
                {
                    throw new PilotServerException("Unable to remove child with reference to parent");
                }
            }
        }

        /// <summary>
        /// When ParentId changes, both parents must agree with the move. The old parent must
        /// resolve and no longer list the object as a child, and the new parent must resolve and
        /// list it. Example: moving X from P to Q needs P's and Q's current children, as
        /// GetActualObjectAsync returns them with the batch passed in, to drop and add X
        /// respectively.
        /// </summary>
        private async Task ValidateParentAsync(INChange change, IDictionary<Guid, INChange> changeList, Guid changesetIdentity)
        {
            var oldParentId = change.Old?.ParentId ?? Guid.Empty;
            var newParentId = change.New.ParentId;
            if (oldParentId != newParentId)
            {
                if (oldParentId != Guid.Empty)
                {
                    var oldParent = await _objectLoader.GetActualObjectAsync(oldParentId, changeList);
                    if (oldParent == null)
                    {
                        throw new ChangeObjectException("DObject.ParentId is changed but old parent not found", change.New.Id, changesetIdentity);
                    }
                    if (oldParent.Children.Any(x => x.ObjectId == change.New.Id))
                    {
                        throw new ChangeObjectException("DObject.ParentId is changed but not deleted from old parent's children", change.New.Id, changesetIdentity);
                    }
                }
                if (newParentId != Guid.Empty)
                {
                    var newParent = await _objectLoader.GetActualObjectAsync(newParentId, changeList);
                    if (newParent == null)
                    {
                        throw new ChangeObjectException("DObject.ParentId is changed but new parent not found", change.New.Id, changesetIdentity);
                    }
                    if (newParent.Children.All(x => x.ObjectId != change.New.Id))
                    {
                        throw new ChangeObjectException("DObject.ParentId is changed but not added to new parent's children", change.New.Id, changesetIdentity);
                    }
                }
            }
        }

        /// <summary>
        /// The fixed root objects must stay Normal and non-secret and hold no files in any
        /// snapshot, and their creator, parent and type must not change.
        /// </summary>
        private static void ValidateSystemObjectChange(INChange change, Guid changesetIdentity)
        {
            if (IsRootObject(change.New))
            {
                if (change.New.StateInfo.State != ObjectState.Normal
                    || change.New.SecretInfo.IsSecret
                    || change.New.ActualFileSnapshot.Files.Any()
                    || change.New.PreviousFileSnapshots.Any()
                    || change.New.CreatorId != change.Old.CreatorId
                    || change.New.ParentId != change.Old.ParentId
                    || change.New.TypeId != change.Old.TypeId)
                {
                    throw new ChangeObjectException("Impossible to apply these changes to the root object", change.New.Id, changesetIdentity);
                }
            }
        }

        /// <summary>
        /// Governs moves into and out of the recycle bin. An object that is Deleted before and
        /// after cannot be changed, and a root object cannot go into the recycle bin. An object
        /// newly placed in the root recycle bin must be marked InRecycleBin by the logged-in person
        /// on one of their positions. It must also be removed from its old parent's children by a
        /// change in the same batch.
        /// </summary>
        private static void ValidateDeletedObjectChanges(INChange change, INPerson person, IReadOnlyDictionary<Guid, INChange> changesById, Guid changesetIdentity)
        {
            if (change.Old != null 
                && change.Old.StateInfo.State == ObjectState.Deleted
                && change.New.StateInfo.State == ObjectState.Deleted)
            {
                throw new ChangeObjectException("Deleted object can not be changed", change.New.Id, changesetIdentity, ChangeObjectErrorKind.Access);
            }
            if (IsRootObject(change.New) && change.New.StateInfo.State == ObjectState.InRecycleBin)
            {
                throw new ChangeObjectException("Impossible to set a flag IsInRecycleBin to the root object", change.New.Id, changesetIdentity);
            }
            if (change.Old != null)
            {
                if (!change.Old.InRootRecycleBin() && change.New.InRootRecycleBin())
                {
                    if (change.New.StateInfo.State != ObjectState.InRecycleBin)
                    {
                        throw new ChangeObjectException("Deleted object hasn't been marked as IsInRecycleBin", change.New.Id, changesetIdentity);
                    }
                    if (change.New.StateInfo.PersonId != person.Id)
                    {
                        throw new ChangeObjectException("Delete initiator person can't differ from logged in person", change.New.Id, changesetIdentity);
                    }
                    if (person.Positions.All(x => x != change.New.StateInfo.PositionId))
                    {
                        throw new ChangeObjectException("Logged in user is not on delete initiator position", change.New.Id, changesetIdentity);
                    }
                    if (change.Old.ParentId != Guid.Empty)
                    {
                        // check if parent's change exists
                        var parentId = change.Old.ParentId;
                        var newObjectId = change.New.Id;
                        // The parent's change must show the object in its old children list and
                        // no longer in its new one.
                        if (!changesById.Values.Any(c => c.Old?.Id == parentId
                                                   && c.Old.Children.Any(x => x.ObjectId == newObjectId)
                                                   && c.New.Children.All(x => x.ObjectId != newObjectId)))
                        {
                            throw new ChangeObjectException("Deleted object is not deleted from parent.Children", change.New.Id, changesetIdentity);
                        }
                    }
                }
                // Leaving the root recycle bin must clear the InRecycleBin state unless the object
                // is being permanently deleted.
                if (change.Old.InRootRecycleBin() && !change.New.InRootRecycleBin() && !change.IsObjectPermanentlyDeleted() && change.New.StateInfo.State == ObjectState.InRecycleBin)
                {
                    throw new ChangeObjectException("Restored object is still marked as IsInRecycleBin", change.New.Id, changesetIdentity);
                }
                // Any state change that ends in InRecycleBin must be part of a deleted subtree
                // whose top is found within this batch; see IsInDeletedParentTree.
                if (!change.Old.StateInfo.Equals(change.New.StateInfo) && change.New.StateInfo.State == ObjectState.InRecycleBin && !IsInDeletedParentTree(change.New, changesById))
                {
                    throw new ChangeObjectException("Deleted object is not in deleted tree", change.New.Id, changesetIdentity);
                }
            }
        }

        /// <summary>
        /// Compares against the six fixed root ids on DObject; any other object is not a root here.
        /// </summary>
        private static bool IsRootObject(INObject @object) => 
            @object.Id == DObject.RootId 
            || @object.Id == DObject.GlobalRootId 
            || @object.Id == DObject.TaskRootId 
            || @object.Id == DObject.ExtensionRootId 
            || @object.Id == DObject.TaskTemplateRootId 
            || @object.Id == DObject.ReportRootId;

        /// <summary>
        /// Only existing objects whose relation list differs are checked. SequenceEqual is
        /// order-sensitive, so a reorder enters the block, but both Except results are then empty.
        /// Each added relation's target must exist and carry a relation with the same Id pointing
        /// back to this object. Removed relations only need their target to exist.
        /// </summary>
        private async Task ValidateRelationsAsync(INChange change, IReadOnlyDictionary<Guid, INChange> changesById, Guid changesetIdentity)
        {
            if (change.Old != null && !change.Old.Relations.SequenceEqual(change.New.Relations))
            {
                var added = change.New.Relations.Except(change.Old.Relations);
                foreach (var addedRelation in added)
                {
                    // The target's new state from the batch wins over the stored one, so both ends
                    // of a relation can be linked in the same changeset.
                    var related = changesById.TryGetValue(addedRelation.TargetId, out var chg)
                        ? chg.New
                        : null;
                    if (related == null)
                    {
                        related = await _objectLoader.LoadObjectAsync(addedRelation.TargetId);
                    }
                    if (related == null)
                    {
                        throw new ChangeObjectException("Related object not found", change.New.Id, changesetIdentity);
                    }
                    if (!related.Relations.Any(x => x.Id == addedRelation.Id && x.TargetId == change.New.Id))
                    {
                        throw new ChangeObjectException("Related object has no link to the relation source", change.New.Id, changesetIdentity);
                    }
                }

                // No back-link check is made for removed relations, so the target may keep or drop
                // its side in this batch.
                var deleted = change.Old.Relations.Except(change.New.Relations);
                foreach (var deletedRelation in deleted)
                {
                    var related = changesById.TryGetValue(deletedRelation.TargetId, out var chg) 
                        ? chg.New 
                        : null;
                    if (related == null)
                    {
                        related = await _objectLoader.LoadObjectAsync(deletedRelation.TargetId);
                    }
                    if (related == null)
                    {
                        throw new ChangeObjectException("Related object not found", change.New.Id, changesetIdentity);
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the parent chain using only the new states in the batch and returns true when
        /// it reaches an object with no parent that is InRecycleBin. The visited set stops the walk
        /// on a cycle, and a parent missing from the batch ends it with false. Example: A
        /// (InRecycleBin, parent B) with B in the batch as InRecycleBin with ParentId empty gives
        /// true; if B is not in the batch the result is false.
        /// </summary>
        private static bool IsInDeletedParentTree(INObject obj, IReadOnlyDictionary<Guid, INChange> changesById)
        {
            if (obj == null || obj.StateInfo.State != ObjectState.InRecycleBin)
                return false;
            var currentObj = obj;
            var visited = new HashSet<Guid>();
            while (currentObj != null && visited.Add(currentObj.Id))
            {
                if (currentObj.ParentId == Guid.Empty && currentObj.StateInfo.State == ObjectState.InRecycleBin)
                    return true;
                currentObj = changesById.TryGetValue(currentObj.ParentId, out var change) 
                    ? change.New 
                    : null;
            }
            return false;
        }

        /// <summary>
        /// Compares signature requests only for files present in both old and new actual snapshots,
        /// matched by file name; newly added files are not checked here.
        /// </summary>
        private static void ValidateSignatures(INChange change, Guid changesetIdentity)
        {
            if (change.Old == null)
            {
                return;
            }

            foreach (var newFile in change.New.ActualFileSnapshot.Files)
            {
                var oldFile = change.Old.ActualFileSnapshot.Files.FirstOrDefault(f => f.Name == newFile.Name);
                if (oldFile != null)
                {
                    ValidateSignatures(change.New.Id, oldFile, newFile, changesetIdentity);
                }
            }
        }

        /// <summary>
        /// Additional requests are ignored. The non-additional request ids may stay identical in
        /// order, or be replaced by a set that shares no id with the old one. Example: old [A, B]
        /// to new [A, C] throws; [B, A] also throws because the order differs and the ids overlap;
        /// [C, D] passes if neither id is empty; an empty new list passes.
        /// </summary>
        private static void ValidateSignatures(Guid objectId, INFile oldFile, INFile newFile, Guid changesetIdentity)
        {
            if (oldFile.SignatureRequests.SequenceEqual(newFile.SignatureRequests))
            {
                return;
            }

            var oldSignatureIds = oldFile.SignatureRequests.Where(s => !s.IsAdditional).Select(s => s.Id).ToList();
            var newSignatureIds = newFile.SignatureRequests.Where(s => !s.IsAdditional).Select(s => s.Id).ToList();

            if (newSignatureIds.SequenceEqual(oldSignatureIds))
                return;

            if (newSignatureIds.Intersect(oldSignatureIds).Any())
            {
                throw new ChangeObjectException("Signature requests definition can not be changed", objectId, changesetIdentity);
            }

            // Only reached for a fully replaced set; each new request must have a non-empty Id.
            foreach (var signatureId in newSignatureIds)
            {
                var signature = newFile.SignatureRequests.First(s => s.Id == signatureId);
                if (signature.Id == Guid.Empty)
                {
                    throw new ChangeObjectException("Signature Id can not be empty", objectId, changesetIdentity);
                }
            }
        }

        /// <summary>
        /// Only acts when the state info changed on an existing object. A client may never set Lock
        /// itself, and any state other than "lock none" must name the acting person as PersonId.
        /// </summary>
        private static void ValidateLockInfo(INChange change, INPerson person, Guid changesetIdentity)
        {
            if (change.Old == null)
            {
                return;
            }
            if (change.Old.StateInfo.Equals(change.New.StateInfo))
            {
                return;
            }
            if (change.New.StateInfo.State == ObjectState.Lock)
            {
                throw new ChangeObjectException("Lock can be accepted by server only", change.New.Id, changesetIdentity);
            }
            if (!change.New.StateInfo.IsLockStateNone() && change.New.StateInfo.PersonId != person.Id)
            {
                throw new ChangeObjectException("INObject.LockInfo.PersonId is not valid. Object can not be locked by another person.", change.New.Id, changesetIdentity);
            }
        }

        /// <summary>
        /// New objects may not start InRecycleBin or Deleted. For existing objects whose state info
        /// changed, four transitions are refused with FrozenObject: Frozen to Deleted, Frozen to
        /// InRecycleBin, InRecycleBin to Frozen and Deleted to Frozen. Other transitions pass here.
        /// </summary>
        private static void ValidateObjectState(INChange change, Guid changesetIdentity)
        {
            if (change.Old == null)
            {
                if (change.New.StateInfo.State == ObjectState.InRecycleBin || change.New.StateInfo.State == ObjectState.Deleted)
                {
                    throw new ChangeObjectException("New object can not be created as Deleted or Permanently deleted.", change.New.Id, changesetIdentity);
                }
                return;
            }
            if (change.Old.StateInfo.Equals(change.New.StateInfo))
            {
                return;
            }
            if (change.New.StateInfo.State == ObjectState.Deleted && change.Old.StateInfo.State == ObjectState.Frozen)
            {
                throw new ChangeObjectException("Frozen object can not be permanently deleted.", change.New.Id, changesetIdentity, ChangeObjectErrorKind.FrozenObject);
            }
            if (change.New.StateInfo.State == ObjectState.InRecycleBin && change.Old.StateInfo.State == ObjectState.Frozen)
            {
                throw new ChangeObjectException("Frozen objects can not be moved to recycle bin.", change.New.Id, changesetIdentity, ChangeObjectErrorKind.FrozenObject);
            }
            if (change.New.StateInfo.State == ObjectState.Frozen && change.Old.StateInfo.State == ObjectState.InRecycleBin)
            {
                throw new ChangeObjectException("Object in recycle bin can not be frozen", change.New.Id, changesetIdentity, ChangeObjectErrorKind.FrozenObject);
            }
            if (change.New.StateInfo.State == ObjectState.Frozen && change.Old.StateInfo.State == ObjectState.Deleted)
            {
                throw new ChangeObjectException("Deleted object can not be frozen", change.New.Id, changesetIdentity, ChangeObjectErrorKind.FrozenObject);
            }
        }

        /// <summary>
        /// New objects cannot be created frozen. For a non-admin, an object that is frozen before
        /// and after is passed to ValidateFrozenObjectChanged. Admins and freeze or unfreeze
        /// transitions are not limited here.
        /// </summary>
        private static void ValidateFrozenState(INChange change, Guid changesetIdentity, INPerson person)
        {
            var storedObj = change.Old;
            var changedObj = change.New;
            if (storedObj == null)
            {
                if (changedObj.StateInfo.State == ObjectState.Frozen)
                {
                    throw new ChangeObjectException("You cannot create frozen object", change.New.Id, changesetIdentity, ChangeObjectErrorKind.FrozenObject);
                }

                return;
            }

            if (changedObj == null)
            {
                return;
            }

            if (!person.IsAdmin && storedObj.StateInfo.State == ObjectState.Frozen && changedObj.StateInfo.State == ObjectState.Frozen)
            {
                ValidateFrozenObjectChanged(change, changesetIdentity);
            }
        }

        /// <summary>
        /// Uses the flags from Comparer.Compare. Changes to attributes, type id, state or secrecy
        /// are refused; any other flag the comparison reports passes.
        /// </summary>
        private static void ValidateFrozenObjectChanged(INChange change, Guid changesetIdentity)
        {
            var storedObj = change.Old;
            var changedObj = change.New;
            var changes = Comparer.Compare(storedObj, changedObj);
            if (changes == ComparisonChanges.None)
            {
                return;
            }
            if (changes.HasFlag(ComparisonChanges.Attributes) || changes.HasFlag(ComparisonChanges.TypeId) ||
                changes.HasFlag(ComparisonChanges.State) || changes.HasFlag(ComparisonChanges.Secret))
            {
                throw new ChangeObjectException("You cannot modify frozen object", change.New.Id, changesetIdentity, ChangeObjectErrorKind.FrozenObject);
            }
        }

        /// <summary>
        /// Applies only to existing objects and walks the attributes declared on the old object's
        /// type. Unchanged values are skipped: both missing, or the old value equals the new. A
        /// numerator change that NumeratorChangeHandler.RegistrationRequired accepts skips the
        /// permission check. Every other change needs attr.CanEdit, judged against the old object.
        /// </summary>
        private void ValidateAttributeAccess(INChange change, INPerson person, Guid changesetIdentity)
        {
            var oldObj = change.Old;
            var newObj = change.New;
            if (oldObj == null || newObj == null)
            {
                return;
            }
            var type = _metadataStorage.TypesCache.Types[oldObj.TypeId];
            foreach (var attr in type.Attributes)
            {
                oldObj.Attributes.TryGetValue(attr.Name, out var oldValue);
                newObj.Attributes.TryGetValue(attr.Name, out var newValue);
                // Setting a value that was missing before, with oldValue null and newValue
                // present, falls through to the permission check.
                if (oldValue == null && newValue == null)
                    continue;
                if (oldValue != null && oldValue.Equals(newValue))
                    continue;

                if (attr.Type == MAttrType.numerator && NumeratorChangeHandler.RegistrationRequired(oldValue, newValue))
                    continue;
                if (!attr.CanEdit(person, oldObj))
                    throw new ChangeObjectException($"You have no permissions to edit attribute \"{attr.Name}\" for object \"{_metadataStorage.TypesCache.Types[change.New.TypeId].Name}\"",
                                                     change.New.Id, changesetIdentity, ChangeObjectErrorKind.Access);
            }
        }

        /// <summary>
        /// Skipped for permanently deleted objects and runs only when SecretInfo changed; a new
        /// object is compared against Public. A missing parent counts as Public. A secret parent
        /// forces a secret child, and unless the object is its own secret root its SecretInfo must
        /// equal the parent's. Example: parent secret with SecretParentId P; the child must carry
        /// that same SecretInfo or name itself as SecretParentId.
        /// </summary>
        private async Task ValidateInheritedAccessAsync(INChange change, IDictionary<Guid, INChange> changeList, Guid changesetIdentity)
        {
            var oldObj = change.Old;
            var newObj = change.New;
            if (change.IsObjectPermanentlyDeleted())
                return;
            
            var oldSecretInfo = oldObj?.SecretInfo ?? SecretInfo.Public;
            var newSecretInfo = newObj.SecretInfo;
            if (oldSecretInfo != newSecretInfo)
            {
                var parentObj = await _objectLoader.GetActualObjectAsync(newObj.ParentId, changeList);
                var parentSecretInfo = parentObj?.SecretInfo ?? SecretInfo.Public;
                if (parentSecretInfo.IsSecret && !newSecretInfo.IsSecret)
                {
                    throw new ChangeObjectException("Secret child can't be added to public object", newObj.Id, changesetIdentity);
                }
                if (newSecretInfo.SecretParentId != newObj.Id && newSecretInfo != parentSecretInfo)
                {
                    throw new ChangeObjectException("SecretInfo is not valid", newObj.Id, changesetIdentity);
                }
            }
        }

        /// <summary>
        /// Rejects a non-empty "$Title" containing characters that Path.GetInvalidFileNameChars
        /// lists for the running platform. For example "a/b" fails because '/' is invalid on every
        /// platform.
        /// </summary>
        private static void ValidateProjectItems(INChange change, Guid changesetIdentity)
        {
            var nameAttribute = change.New.Attributes.TryGetValue("$Title", out var attribute);
            if (nameAttribute && !string.IsNullOrEmpty(attribute.StrValue) && attribute.StrValue.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                throw new ChangeObjectException("Name " + attribute.StrValue + " is not allowed", change.New.Id, changesetIdentity);
            }
        }
    }
}
