/*
 * Validates a batch of object changes submitted together, throwing ChangeObjectException (or
 * PilotServerException in one child check) at the first rule broken. ValidateIntegrityAsync checks
 * each change for structural consistency: types, parent and child links, relations, files,
 * signatures, locks, states and the recycle bin. ValidateAccessAsync checks what the submitting
 * person may do, change by change. Both index the batch by new object id, so a check on one change
 * can see the pending version of another object in the same batch, either directly or through the
 * object loader's GetActualObjectAsync. Type, user state and transition data come from the
 * metadata storage, and every field is set once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.DataModifier;
using IObjectLoader = Welletec.Pilot.DataModifier.IObjectLoader;

namespace Welletec.Pilot.Server
{
    internal class ChangeValidator
    {
        private readonly IObjectSecurity _objectSecurity;
        private readonly IObjectLoader _objectLoader;
        private readonly IMetadataStorage _metadataStorage;
        /// <summary>
        /// When true, ValidateChangeAsync requires a newly created object's CreatorId to equal the
        /// submitting person's id.
        /// </summary>
        private readonly bool _validateCreator;
        /// <summary>
        /// Built from the Metadata value read at construction time; it decides which non-admins may
        /// still delete permanently.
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
        /// Runs the integrity checks on every change in the batch, in a fixed order. Because the
        /// loop ends at the first exception, the earlier checks decide which error is reported.
        /// </summary>
        public async Task ValidateIntegrityAsync(IEnumerable<INChange> changes, INPerson person, Guid changesetIdentity, Guid? changesExtensionId = null)
        {
            try
            {
                // ToDictionary throws ArgumentException on a duplicate key, so a batch with two
                // changes for the same New.Id is rejected before any check runs.
                var changesById = changes.ToDictionary(x => x.New.Id);
                foreach (var change in changesById.Values)
                {
                    // When Comparer reports Old and New as equal, the change is skipped and none
                    // of the checks below run for it.
                    if (Comparer.AreEqual(change.Old, change.New))
                        continue;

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
            catch (ChangeObjectException ex) when(changesExtensionId != null && ex.ChangesExtensionId == null)
            {
                // Rewraps the exception only when the caller gave an extension id and the
                // exception has none yet, so an id that is already set is kept.
                throw new ChangeObjectException(ex, changesExtensionId);
            }
        }

        /// <summary>
        /// Runs the permission checks for each change. Unlike the integrity pass, changes with
        /// equal Old and New are not skipped here.
        /// </summary>
        public async Task ValidateAccessAsync(IReadOnlyCollection<INChange> changes, INPerson person, Guid changesetIdentity, IReadOnlyDictionary<int, INOrganisationUnit> organizationUnits, Guid? changesExtensionId = null)
        {
            try {
                var changesById = changes.ToDictionary(x => x.New.Id);
                foreach(var change in changes) {
                    // The stored version comes from the loader, not from the batch, so the
                    // security check compares the change against persisted data.
                    var storedObj = await _objectLoader.LoadObjectAsync(change.New.Id);
                    await ValidateAccessAsync(person, change, storedObj, changesetIdentity, changesById, organizationUnits);
                    ValidateAttributeAccess(change, person, changesetIdentity);
                    ValidateState(change, person, changesetIdentity);
                    ValidateFrozenState(change, changesetIdentity, person);
                    ValidateDeletePermanently(change, person, changesetIdentity);
                }
            } catch (ChangeObjectException ex) when(changesExtensionId != null && ex.ChangesExtensionId == null)
            {
                throw new ChangeObjectException(ex, changesExtensionId);
            }
        }

        /// <summary>
        /// Permanent deletion needs admin rights or a matching exclusion rule. After that, even an
        /// admin may not permanently delete an object created in this same change (Old is null).
        /// </summary>
        private void ValidateDeletePermanently(INChange change, INPerson person, Guid changesetIdentity)
        {
            if (change.IsObjectPermanentlyDeleting())
            {
                if (!person.IsAdmin && !_changeValidatorExclusions.IsPermanentDeleteAllowed(person, change))
                    throw new ChangeObjectException("You do not have permission to delete this object", change.New.Id, changesetIdentity, ChangeObjectErrorKind.NoPermission);

                if (change.Old == null)
                    throw new ChangeObjectException("Attempt to permanently delete created in the same change object", change.New.Id, changesetIdentity);
            }
        }

        /// <summary>
        /// Applies only to creations. The type must exist in the cache and not be marked deleted,
        /// and the new id must not be Guid.Empty. These exceptions carry no object id.
        /// </summary>
        private void ValidateCreationObjectType(INChange change, Guid changesetIdentity)
        {
            if (change.Old != null)
                return;

            if (!_metadataStorage.TypesCache.Types.TryGetValue(change.New.TypeId, out var type))
                throw new ChangeObjectException($"Unknown type {change.New.TypeId}", changesetIdentity);

            if (type.IsDeleted)
                throw new ChangeObjectException($"Forbidden to create object of deleted type id: {change.New.TypeId}", changesetIdentity);

            if (change.New.Id == Guid.Empty)
                throw new ChangeObjectException("DObject.Id can not be Guid.Empty", changesetIdentity);
        }

        /// <summary>
        /// Checks every UserState attribute of the object's type. When an attribute's value differs
        /// from the old one, the metadata must define a transition between the two states, and the
        /// person must be allowed at least one such transition.
        /// </summary>
        private void ValidateState(INChange change, INPerson person, Guid changesetIdentity)
        {
            if (!_metadataStorage.TypesCache.Types.TryGetValue(change.New.TypeId, out var type))
                throw new ChangeObjectException($"Unknown type {change.New.TypeId}", changesetIdentity);

            foreach (var stateAttribute in type.Attributes.Where(x => x.Type == MAttrType.UserState))
            {
                // A missing old object or missing old value counts as NONE_STATE_ID. So creating
                // an object in state S needs a transition from NONE_STATE_ID to S.
                var oldValue = change.Old?.Attributes.GetStateValue(stateAttribute.Name) ?? SystemStates.NONE_STATE_ID;
                var newValue = change.New.Attributes.GetStateValue(stateAttribute.Name);

                if (oldValue == newValue)
                    continue;

                // The names are used only in messages and are null when the id is not among the
                // user states.
                var oldStateName = _metadataStorage.Metadata.UserStates.FirstOrDefault(x => x.Id == oldValue)?.Name;
                var newStateName = _metadataStorage.Metadata.UserStates.FirstOrDefault(x => x.Id == newValue)?.Name;

                // A new loader and transition manager are built for each changed attribute. They
                // read Metadata lazily through the lambda.
                var stateDataLoader = new MetadataStateDataLoader(() => _metadataStorage.Metadata);
                var transitionManager = new TransitionManager(stateDataLoader);
                var transitions = transitionManager.GetAllTransitions(oldValue, stateAttribute).Where(t => t.StateTo == newValue).ToList();
                if (!transitions.Any())
                {
                    throw new ChangeObjectException($"There is no transition from state {oldStateName} to {newStateName} for type {type.Name}", change.New.Id, changesetIdentity);
                }

                // Transition conditions are evaluated on the attributes the object had before this
                // change. A new object has no earlier attributes, so its new ones are used.
                var attributes = change.Old == null ? change.New.Attributes : change.Old.Attributes;
                if (transitions.All(t => !transitionManager.IsTransitionAvailable(t, attributes, person)))
                {
                    throw new ChangeObjectException($"You have no permissions for transition from state {oldStateName} to {newStateName} for type {type.Name}", change.New.Id, changesetIdentity);
                }
            }
        }

        /// <summary>
        /// Gives per-file revision states the same transition rules, for files in the object's
        /// snapshots whose names are XPS- or PDF-like. The transitions come from the type's
        /// StateMachineId rather than from an attribute.
        /// </summary>
        private void ValidateRevisionState(INChange change, INPerson person, Guid changesetIdentity)
        {
            if (!_metadataStorage.TypesCache.Types.TryGetValue(change.New.TypeId, out var type))
                throw new ChangeObjectException($"Unknown type {change.New.TypeId}", changesetIdentity);

            var fileWithRevisionState = change.New.GetSnapshotsFiles().Where(f => FileExtensionHelper.IsXpsOrPdfAlike(f.file.Name)).ToList();
            // For a new object the old list is empty, so every matching file starts from
            // NONE_STATE_ID.
            var oldFileWithRevisionState = change.Old == null ? new List<(DateTime snapshotCreated, INFile file)>() : change.Old.GetSnapshotsFiles().Where(f => FileExtensionHelper.IsXpsOrPdfAlike(f.file.Name)).ToList();
            var stateDataLoader = new MetadataStateDataLoader(() => _metadataStorage.Metadata);
            var transitionManager = new TransitionManager(stateDataLoader);

            foreach (var newF in fileWithRevisionState)
            {
                var newStateValue = newF.file.StateId;
                
                // A file matches its old version only when both the file id and the snapshot
                // creation time are equal. With no match, FirstOrDefault returns a default tuple
                // whose file is null, which gives NONE_STATE_ID.
                var oldStateValue = oldFileWithRevisionState.FirstOrDefault(x => x.file.Id == newF.file.Id && x.snapshotCreated == newF.snapshotCreated).file?.StateId ?? SystemStates.NONE_STATE_ID;
                if (oldStateValue == newStateValue)
                    continue;

                var oldStateName = _metadataStorage.Metadata.UserStates.FirstOrDefault(x => x.Id == oldStateValue)?.Name;
                var newStateName = _metadataStorage.Metadata.UserStates.FirstOrDefault(x => x.Id == newStateValue)?.Name;

                // A type without a state machine rejects any change of file state, including the
                // first state set on a new file.
                if (type.StateMachineId == Guid.Empty)
                    throw new ChangeObjectException($"The state machine is not set for type {type.Name} to execute transition from state {oldStateName} to {newStateName} for file {newF.file.Name}", change.New.Id, changesetIdentity);

                var transitions = transitionManager.GetAllTransitions(oldStateValue, type.StateMachineId).Where(t => t.StateTo == newStateValue).ToList();
                if (!transitions.Any())
                {
                    throw new ChangeObjectException($"There is no transition from state {oldStateName} to {newStateName} for type {type.Name} and file {newF.file.Name}", change.New.Id, changesetIdentity);
                }

                // Availability is judged with null attributes, so the person is checked but no
                // object attributes are.
                if (transitions.All(t => !transitionManager.IsTransitionAvailable(t, null, person)))
                {
                    throw new ChangeObjectException($"You have no permissions for transition from state {oldStateName} to {newStateName} for type {type.Name} and file {newF.file.Name}", change.New.Id, changesetIdentity);
                }
            }
        }

        /// <summary>
        /// Checks only access records that are new in this change, or all records when the object
        /// is new. A record whose InheritanceSource is this object itself must be owned by one of
        /// the submitting person's positions. Records with any other source pass.
        /// </summary>
        private static void ValidateAccessRecords(INChange change, INPerson person, Guid changesetIdentity)
        {
            var access = change.Old is null
                ? change.New.Access
                : change.New.Access.Except(change.Old.Access);
            foreach (var record in access)
            {
                if (person.Positions.All(x => x != record.RecordOwnerPosition) &&
                    record.InheritanceSource == change.New.Id)
                {
                    throw new ChangeObjectException($"[{change.New.Id}] Access.RecordOwnerPosition can not be different from change creators position", change.New.Id, changesetIdentity);
                }
            }
        }

        /// <summary>
        /// Guards the file lists of earlier snapshots on existing objects. Snapshots are matched by
        /// Created time. Removing only system-extension files needs no admin rights, and removing
        /// any other file needs an admin. Any removal at all also needs a HistoryItemId. For
        /// example, if old is {A,B} and new is {A}, with B not a system file, a non-admin is
        /// rejected, and an admin passes only when HistoryItemId is not Guid.Empty.
        /// </summary>
        private static void ValidateSnapshots(INChange change, INPerson person, Guid changesetIdentity)
        {
            if (change.Old == null)
                return;

            // ToDictionary throws ArgumentException if two old snapshots share a Created time.
            var snapshots = change.Old.PreviousFileSnapshots.ToDictionary(s => s.Created, s => new HashSet<Guid>(s.Files.Select(f => f.Id)));
            if (!snapshots.Any())
                return;

            var items = change.New.PreviousFileSnapshots;
            foreach (var value in items)
            {
                // New snapshots with a Created time unknown in Old are not checked here.
                if (snapshots.TryGetValue(value.Created, out var old))
                {
                    var deletedFiles = old.Except(value.Files.Select(f => f.Id)).ToList();

                    if (!deletedFiles.Any())
                        continue;
                    // System files are gathered from all old previous snapshots, not only from the
                    // matching one.
                    var systemFiles = change.Old.PreviousFileSnapshots
                        .SelectMany(x => x.Files)
                        .Where(f => FileExtensionHelper.IsFileWithSysExt(f.Name)).Select(y => y.Id);
                    // Any removed id left after taking out the system files counts as a
                    // replacement.
                    var replacements = deletedFiles.Except(systemFiles);
                    if (replacements.Any())
                    {
                        if (!person.IsAdmin)
                            throw new ChangeObjectException("You do not have permission to replace file in the snapshot", change.New.Id, changesetIdentity);
                    }

                    if (change.HistoryItemId == Guid.Empty)
                        throw new ChangeObjectException("File replacement in the snapshot is not allowed without the history item", change.New.Id, changesetIdentity);
                }
            }
        }

        /// <summary>
        /// First rejects a change that introduces duplicate document names into an object that had
        /// none. Objects that already had duplicates pass. Then, if the type has a non-empty file
        /// size limit, it checks the extension and size of each file in the actual snapshot that
        /// was not in the old actual snapshot. An unknown type skips the limit check.
        /// </summary>
        private static void ValidateFiles(INChange change, Guid changesetIdentity, IMetadataStorage metadataStorage)
        {
            var oldHasDuplicateFiles = change.Old != null && HasDuplicateFiles(change.Old);
            var newHasDuplicateFiles = HasDuplicateFiles(change.New);
            if (!oldHasDuplicateFiles && newHasDuplicateFiles)
                throw new ChangeObjectException("File with the same name already exists", change.New.Id, changesetIdentity);

            var typeId = change.New.TypeId;
            if (metadataStorage.TypesCache.Types.TryGetValue(typeId, out var type))
            {
                var fileSizeLimitConf = type.ParsedConfiguration().FileSizeLimitConfiguration;
                if (fileSizeLimitConf == null || fileSizeLimitConf.IsEmpty)
                    return;

                var oldFiles = change.Old?.ActualFileSnapshot?.Files ?? Enumerable.Empty<INFile>();
                var files = change.New.ActualFileSnapshot.Files;
                // Except relies on INFile equality, so files that equal an old file are not
                // checked again.
                var resultedFiles = files.Except(oldFiles).ToList();

                foreach (var file in resultedFiles)
                {
                    var extension = Path.GetExtension(file.Name);
                    var allowanceResult = fileSizeLimitConf.CheckFileAllowance(extension, file.Size);
                    if (allowanceResult == FileAllowanceResult.FileExtensionNotAllowed)
                        throw new ChangeObjectException($"{extension} files are not allowed", changesetIdentity);

                    if (allowanceResult == FileAllowanceResult.SizeLimitExceeded)
                        throw new ChangeObjectException($"Size limit for {extension} file exceeded", changesetIdentity);
                }
            }
        }

        /// <summary>
        /// Looks for repeated names among supported documents within each single snapshot. For
        /// example, ["a.pdf","a.pdf"] gives a count of 2 but 1 distinct name, so the result is
        /// true. Distinct uses default string equality, which is case-sensitive.
        /// </summary>
        private static bool HasDuplicateFiles(INObject obj)
        {
            return obj.AllSnapshots().Any(s =>
                                          {
                                              var documentNames = s.Files.Select(x => x.Name).Where(FileExtensionHelper.IsSupportedDocument).ToList();
                                              return documentNames.Count != documentNames.Distinct().Count();
                                          });
        }

        /// <summary>
        /// Basic creation and move rules: the creator must match when _validateCreator is set, a
        /// new object needs a non-zero type id, an object may not be its own parent, and a
        /// non-empty parent must resolve unless the object is permanently deleted.
        /// </summary>
        private async Task ValidateChangeAsync(INPerson person, INChange change, IDictionary<Guid, INChange> changeList, Guid changesetIdentity)
        {
            if (_validateCreator && change.Old == null && change.New.CreatorId != person.Id)
                throw new ChangeObjectException("Creator is not the same as current user", changesetIdentity);

            if (change.Old == null && change.New.TypeId == 0)
                throw new ChangeObjectException("Object type must be specified", changesetIdentity);

            if (change.New.ParentId == change.New.Id)
                throw new ChangeObjectException("Object can not be moved to itself", change.New.Id, changesetIdentity);

            //if object is permanently deleting, parent may be not exist anymore
            if (!change.IsObjectPermanentlyDeleted())
            {
                if (change.New.ParentId != Guid.Empty)
                {
                    // The parent is looked up in the batch first, so a parent created in the same
                    // batch counts as found.
                    var parent = await _objectLoader.GetActualObjectAsync(change.New.ParentId, changeList);
                    if (parent == null) throw new ChangeObjectException($"Parent object is not found {change.New.ParentId}", change.New.Id, changesetIdentity, ChangeObjectErrorKind.ParentNotFound);
                }
            }
        }

        /// <summary>
        /// DemandChangeAsync returns a pair: Item1 tells whether the change is allowed, and Item2
        /// is the reason added to the message.
        /// </summary>
        private async Task ValidateAccessAsync(INPerson person, INChange change, INObject storedObj, Guid changesetIdentity, IReadOnlyDictionary<Guid, INChange> changesById, IReadOnlyDictionary<int, INOrganisationUnit> organizationUnits)
        {
            var demandChangeResult = await _objectSecurity.DemandChangeAsync(storedObj, change, AccessSubject.ByPerson(person), changesById, organizationUnits);
            if (!demandChangeResult.Item1)
            {
                throw new ChangeObjectException($"[{change.New.Id}] Change is not allowed: {demandChangeResult.Item2}", change.New.Id, changesetIdentity, ChangeObjectErrorKind.NoPermission);
            }    
        }

        /// <summary>
        /// Compares the child lists with Except, which relies on DChild equality. Each added child
        /// must have a non-empty id, must not be the object itself, must resolve through the batch
        /// or storage, must not list its own id in its Context, must match the declared type id,
        /// and must not be deleted.
        /// </summary>
        private async Task ValidateChildrenAsync(INChange change, IDictionary<Guid, INChange> changes, Guid changesetIdentity)
        {
            var oldChildren = change.Old?.Children ?? new List<DChild>();
            var newChildren = change.New.Children;

            var addedChildren = newChildren.Except(oldChildren);
            foreach (var addedChild in addedChildren)
            {
                if (addedChild.ObjectId == Guid.Empty)
                    throw new ChangeObjectException("DChild.ObjectId can not be Guid.Empty", change.New.Id, changesetIdentity);

                if (addedChild.ObjectId == change.New.Id)
                    throw new ChangeObjectException("DObject.Children can not contain the object itself", change.New.Id, changesetIdentity);

                // Looking in the batch first lets a child created or moved in the same batch be
                // added.
                var childObj = await _objectLoader.GetActualObjectAsync(addedChild.ObjectId, changes);
                if (childObj == null)
                    throw new ChangeObjectException("Child object not found", change.New.Id, changesetIdentity);

                if (childObj.Context.Contains(addedChild.ObjectId))
                    throw new ChangeObjectException("DObject.Children recursion is not allowed", change.New.Id, changesetIdentity);

                if (childObj.TypeId != addedChild.TypeId)
                    throw new ChangeObjectException("DChild.TypeId is not correct", change.New.Id, changesetIdentity);

                if (childObj.StateInfo.State == ObjectState.InRecycleBin || childObj.StateInfo.State == ObjectState.DeletedPermanently)
                    throw new ChangeObjectException("Unable to add deleted object into the child list", change.New.Id, changesetIdentity);
            }

            var removedChildren = oldChildren.Except(newChildren);
            foreach (var removedChild in removedChildren)
            {
                var childObj = await _objectLoader.GetActualObjectAsync(removedChild.ObjectId, changes);
                // && binds tighter than ||. Removing a child fails if the child cannot be found,
                // or if it is still alive and still names this object as its parent.
                if (childObj == null ||
                    childObj.StateInfo.State == ObjectState.Alive && childObj.ParentId == change.New.Id)
                {
                    // This is a PilotServerException, not a ChangeObjectException, so the
                    // extension-id rewrap in the public methods does not apply to it.
                    throw new PilotServerException("Unable to remove child with reference to parent");
                }
            }
        }

        /// <summary>
        /// When ParentId changes, both sides must agree. The old parent's version in the batch or
        /// storage must no longer list the object, and the new parent's version must list it. For a
        /// new object the old parent is Guid.Empty, so only the new parent is checked.
        /// </summary>
        private async Task ValidateParentAsync(INChange change, IDictionary<Guid, INChange> changeList, Guid changesetIdentity)
        {
            var oldParentId = change.Old == null ? Guid.Empty : change.Old.ParentId;
            var newParentId = change.New.ParentId;

            if (oldParentId != newParentId)
            {
                if (oldParentId != Guid.Empty)
                {
                    var oldParent = await _objectLoader.GetActualObjectAsync(oldParentId, changeList);

                    if (oldParent == null)
                        throw new ChangeObjectException("DObject.ParentId is changed but old parent not found", change.New.Id, changesetIdentity);

                    if (oldParent.Children.Any(x => x.ObjectId == change.New.Id))
                        throw new ChangeObjectException("DObject.ParentId is changed but not deleted from old parent's children", change.New.Id, changesetIdentity);
                }

                if (newParentId != Guid.Empty)
                {
                    var newParent = await _objectLoader.GetActualObjectAsync(newParentId, changeList);
                    if (newParent == null)
                        throw new ChangeObjectException("DObject.ParentId is changed but new parent not found", change.New.Id, changesetIdentity);

                    if (newParent.Children.All(x => x.ObjectId != change.New.Id))
                        throw new ChangeObjectException("DObject.ParentId is changed but not added to new parent's children", change.New.Id, changesetIdentity);
                }
            }
        }

        /// <summary>
        /// A root object must stay alive, public and without files or earlier snapshots, and must
        /// keep its creator, parent and type.
        /// </summary>
        private static void ValidateSystemObjectChange(INChange change, Guid changesetIdentity)
        {
            if (IsRootObject(change.New) &&
                (change.New.StateInfo.State != ObjectState.Alive || change.New.SecretInfo.IsSecret || change.New.ActualFileSnapshot.Files.Any() ||
                       change.New.PreviousFileSnapshots.Any() || change.New.CreatorId != change.Old.CreatorId || change.New.ParentId != change.Old.ParentId ||
                       change.New.TypeId != change.Old.TypeId))
            {
                throw new ChangeObjectException("Impossible to apply these changes to the root object", change.New.Id, changesetIdentity);
            }
        }

        /// <summary>
        /// Rules for deleted objects and the recycle bin. A permanently deleted object cannot be
        /// changed further, and a root object cannot be put in the recycle bin. The remaining rules
        /// need an existing object.
        /// </summary>
        private static void ValidateDeletedObjectChanges(INChange change, INPerson person, IReadOnlyDictionary<Guid, INChange> changesById, Guid changesetIdentity)
        {
            // For a new object Old is null, so the first comparison is false and this rule does
            // not apply.
            if (change.Old?.StateInfo.State == ObjectState.DeletedPermanently && change.New.StateInfo.State == ObjectState.DeletedPermanently)
                throw new ChangeObjectException("Deleted object can not be changed", change.New.Id, changesetIdentity, ChangeObjectErrorKind.NoPermission);

            if (IsRootObject(change.New) && change.New.StateInfo.State == ObjectState.InRecycleBin)
                throw new ChangeObjectException("Impossible to set a flag IsInRecycleBin to the root object", change.New.Id, changesetIdentity);

            if (change.Old != null)
            {
                // When an object moves into the root recycle bin, its state must be InRecycleBin,
                // and the state's person and position must be the submitting person and one of
                // their positions.
                if (!change.Old.InRootRecycleBin() && change.New.InRootRecycleBin())
                {
                    if (change.New.StateInfo.State != ObjectState.InRecycleBin)
                        throw new ChangeObjectException("Deleted object hasn't been marked as IsInRecycleBin", change.New.Id, changesetIdentity);

                    if (change.New.StateInfo.PersonId != person.Id)
                        throw new ChangeObjectException("Delete initiator person can't differ from logged in person", change.New.Id, changesetIdentity);

                    if (person.Positions.All(x => x != change.New.StateInfo.PositionId))
                        throw new ChangeObjectException("Logged in user is not on delete initiator position", change.New.Id, changesetIdentity);

                    // If the object had a parent, the batch must also hold a change to that parent
                    // that removes the object from its Children.
                    if (change.Old.ParentId != Guid.Empty)
                    {
                        var oldParentId = change.Old.ParentId;
                        var newObjectId = change.New.Id;
                        var isDeleted = changesById.Values.Any(c => c.Old != null &&
                            c.Old.Id == oldParentId &&
                            c.Old.Children.Any(x => x.ObjectId == newObjectId) &&
                            c.New.Children.All(x => x.ObjectId != newObjectId));
                        if (!isDeleted)
                            throw new ChangeObjectException("Deleted object is not deleted from parent.Children", change.New.Id, changesetIdentity);
                    }
                }

                // A restore out of the root recycle bin, unless it is a permanent deletion, must
                // clear the InRecycleBin state.
                if (change.Old.InRootRecycleBin() && !change.New.InRootRecycleBin() && !change.IsObjectPermanentlyDeleted())
                {
                    if (change.New.StateInfo.State == ObjectState.InRecycleBin)
                        throw new ChangeObjectException("Restored object is still marked as IsInRecycleBin", change.New.Id, changesetIdentity);
                }

                // Any state change that ends in InRecycleBin must sit inside a deleted tree formed
                // within this batch.
                if (!change.Old.StateInfo.Equals(change.New.StateInfo) && change.New.StateInfo.State == ObjectState.InRecycleBin)
                {
                    if (!IsInDeletedParentTree(change.New, changesById))
                        throw new ChangeObjectException("Deleted object is not in deleted tree", change.New.Id, changesetIdentity);
                }
            }
        }

        /// <summary>
        /// True for exactly six fixed root ids from DObject.
        /// </summary>
        private static bool IsRootObject(INObject @object)
        {
            return @object.Id == DObject.RootId ||
                   @object.Id == DObject.GlobalRootId ||
                   @object.Id == DObject.TaskRootId ||
                   @object.Id == DObject.ExtensionRootId ||
                   @object.Id == DObject.TaskTemplateRootId ||
                   @object.Id == DObject.ReportRootId;
        }


        /// <summary>
        /// Checks only existing objects whose relation list changed. SequenceEqual is
        /// order-sensitive, so a mere reordering enters this branch, but then Except finds nothing
        /// to check.
        /// </summary>
        private async Task ValidateRelationsAsync(INChange change, IReadOnlyDictionary<Guid, INChange> changesById, Guid changesetIdentity)
        {
            if (change.Old != null && !change.Old.Relations.SequenceEqual(change.New.Relations))
            {
                var addedRelations = change.New.Relations.Except(change.Old.Relations);
                foreach (var addedRelation in addedRelations)
                {
                    // The target's version in the batch wins over the stored one, so a back-link
                    // added in the same batch is seen.
                    var changed = changesById.TryGetValue(addedRelation.TargetId, out var ch) ? ch.New : null;
                    var relatedObject = changed ?? await _objectLoader.LoadObjectAsync(addedRelation.TargetId);
                    if (relatedObject == null)
                        throw new ChangeObjectException("Related object not found", change.New.Id, changesetIdentity);

                    // An added relation needs a matching relation with the same Id on the target
                    // that points back to this object.
                    if (!relatedObject.Relations.Any(x => x.Id == addedRelation.Id && x.TargetId == change.New.Id))
                        throw new ChangeObjectException("Related object has no link to the relation source", change.New.Id, changesetIdentity);
                }

                // For removed relations the target only has to exist. Removal of its back-link is
                // not checked here.
                var removedRelations = change.Old.Relations.Except(change.New.Relations);
                foreach (var removedRelation in removedRelations)
                {
                    var changed = changesById.TryGetValue(removedRelation.TargetId, out var ch) ? ch.New : null;
                    var relatedObject = changed ?? await _objectLoader.LoadObjectAsync(removedRelation.TargetId);
                    if (relatedObject == null)
                        throw new ChangeObjectException("Related object not found", change.New.Id, changesetIdentity);
                }
            }
        }

        /// <summary>
        /// Walks up the parent chain using only objects in the batch. It returns true when it
        /// reaches an object with no parent that is InRecycleBin. The states of objects in between
        /// are not checked. The walk returns false when an ancestor is not in the batch or an id
        /// repeats. For example, if X is in the bin with parent P, and P is in the batch with an
        /// empty ParentId and also in the bin, the result is true. If P is not in the batch, the
        /// result is false.
        /// </summary>
        private static bool IsInDeletedParentTree(INObject obj, IReadOnlyDictionary<Guid, INChange> changesById)
        {
            if (obj == null || obj.StateInfo.State != ObjectState.InRecycleBin)
                return false;

            INObject parent = obj;
            var visited = new HashSet<Guid>();
            while (parent != null && visited.Add(parent.Id))
            {
                if (parent.ParentId == Guid.Empty && parent.StateInfo.State == ObjectState.InRecycleBin)
                    return true;

                parent = changesById.TryGetValue(parent.ParentId, out var changedObj) ? changedObj.New : null;
            }

            return false;
        }

        /// <summary>
        /// Pairs files in the actual snapshots by name. New files with no old name match are
        /// skipped, and with duplicate old names the first match is used.
        /// </summary>
        private static void ValidateSignatures(INChange change, Guid changesetIdentity)
        {
            if (change.Old == null)
                return;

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
        /// Only non-additional signature requests are compared, in order. Once their ids differ in
        /// any way, no id may be shared between the old and new lists, so the set can only be
        /// replaced as a whole. For example, [A,B] to [A,B,C] is rejected, as is [A,B] to [B,A].
        /// [A] to [C] passes, provided C is not Guid.Empty.
        /// </summary>
        private static void ValidateSignatures(Guid objectId, INFile oldFile, INFile newFile, Guid changesetIdentity)
        {
            if (oldFile.SignatureRequests.SequenceEqual(newFile.SignatureRequests))
                return;

            var oldSignatureIds = oldFile.SignatureRequests.Where(s => !s.IsAdditional).Select(s => s.Id).ToList();
            var newSignatureIds = newFile.SignatureRequests.Where(s => !s.IsAdditional).Select(s => s.Id).ToList();

            if (oldSignatureIds.SequenceEqual(newSignatureIds))
                return;

            if (newSignatureIds.Intersect(oldSignatureIds).Any())
                throw new ChangeObjectException("Signature requests definition can not be changed", objectId, changesetIdentity);

            foreach (var signatureId in newSignatureIds)
            {
                var newSignature = newFile.SignatureRequests.First(s => s.Id == signatureId);
                if (newSignature.Id == Guid.Empty)
                    throw new ChangeObjectException("Signature Id can not be empty", objectId, changesetIdentity);
            }
        }

        /// <summary>
        /// Applies only when an existing object's StateInfo changes. A client may never set
        /// LockAccepted, and any lock state other than none must name the submitting person.
        /// </summary>
        private static void ValidateLockInfo(INChange change, INPerson person, Guid changesetIdentity)
        {
            if (change.Old == null)
                return;

            if (change.Old.StateInfo.Equals(change.New.StateInfo))
                return;

            if (change.New.StateInfo.State == ObjectState.LockAccepted)
                throw new ChangeObjectException("Lock can be accepted by server only", change.New.Id, changesetIdentity);

            if (!change.New.StateInfo.IsLockStateNone() && change.New.StateInfo.PersonId != person.Id)
                throw new ChangeObjectException("INObject.LockInfo.PersonId is not valid. Object can not be locked by another person.", change.New.Id, changesetIdentity);
        }

        /// <summary>
        /// New objects cannot start out deleted. For existing objects with changed state, it
        /// forbids moves between Frozen and the deleted states in either direction.
        /// </summary>
        private static void ValidateObjectState(INChange change, Guid changesetIdentity)
        {
            if (change.Old == null)
            {
                if (change.New.StateInfo.State == ObjectState.InRecycleBin || change.New.StateInfo.State == ObjectState.DeletedPermanently)
                    throw new ChangeObjectException("New object can not be created as Deleted or Permanently deleted.", change.New.Id, changesetIdentity);
            }
            else
            {
                if (change.Old.StateInfo.Equals(change.New.StateInfo))
                    return;

                if (change.New.StateInfo.State == ObjectState.DeletedPermanently
                    && change.Old.StateInfo.State == ObjectState.Frozen)
                    throw new ChangeObjectException("Frozen object can not be permanently deleted.", change.New.Id, changesetIdentity, ChangeObjectErrorKind.FrozenObject);

                if (change.New.StateInfo.State == ObjectState.InRecycleBin && change.Old.StateInfo.State == ObjectState.Frozen)
                    throw new ChangeObjectException("Frozen objects can not be moved to recycle bin.", change.New.Id, changesetIdentity, ChangeObjectErrorKind.FrozenObject);

                if (change.New.StateInfo.State == ObjectState.Frozen && change.Old.StateInfo.State == ObjectState.InRecycleBin)
                    throw new ChangeObjectException("Object in recycle bin can not be frozen", change.New.Id, changesetIdentity, ChangeObjectErrorKind.FrozenObject);

                if (change.New.StateInfo.State == ObjectState.Frozen && change.Old.StateInfo.State == ObjectState.DeletedPermanently)
                    throw new ChangeObjectException("Deleted object can not be frozen", change.New.Id, changesetIdentity, ChangeObjectErrorKind.FrozenObject);
            }
        }

        /// <summary>
        /// A new object cannot be created frozen. Editing an object that stays frozen goes through
        /// the field comparison, and admins skip that check.
        /// </summary>
        private static void ValidateFrozenState(INChange change, Guid changesetIdentity, INPerson person)
        {
            var old = change.Old;
            var @new = change.New;
            if (old == null)
            {
                if (@new.StateInfo.State == ObjectState.Frozen)
                    throw new ChangeObjectException("You cannot create frozen object", change.New.Id, changesetIdentity, ChangeObjectErrorKind.FrozenObject);
            }
            else
            {
                if (@new == null)
                {
                    return;
                }

                if (!person.IsAdmin && old.StateInfo.State == ObjectState.Frozen && @new.StateInfo.State == ObjectState.Frozen)
                {
                    ValidateFrozenObjectChanged(change, changesetIdentity);
                }
            }
        }

        /// <summary>
        /// Rejects the change when the comparison flags share any bit with the fixed mask.
        /// Differences whose flags fall outside the mask are allowed on frozen objects.
        /// </summary>
        private static void ValidateFrozenObjectChanged(INChange change, Guid changesetIdentity)
        {
            var old = change.Old;
            var @new = change.New;

            var comparisonChanges = Comparer.Compare(old, @new);
            if (comparisonChanges == ComparisonChanges.None)
                return;

            const ComparisonChanges lockedAttributesMask = (ComparisonChanges)23;
            if ((lockedAttributesMask & comparisonChanges) != 0)
                throw new ChangeObjectException("You cannot modify frozen object", change.New.Id, changesetIdentity, ChangeObjectErrorKind.FrozenObject);
        }

        /// <summary>
        /// For existing objects, each attribute declared on the old type whose value changed needs
        /// CanEdit, judged against the old object. Keys that the type does not declare are not
        /// checked.
        /// </summary>
        private void ValidateAttributeAccess(INChange change, INPerson person, Guid changesetIdentity)
        {
            var old = change.Old;
            var @new = change.New;

            if (old == null || @new == null)
                return;

            var type = _metadataStorage.TypesCache.Types[old.TypeId];
            foreach (var attr in type.Attributes)
            {
                old.Attributes.TryGetValue(attr.Name, out var oldV);
                @new.Attributes.TryGetValue(attr.Name, out var newV);

                if (oldV == null && newV == null)
                {
                    continue;
                }

                if (oldV == null || !oldV.Equals(newV))
                {
                    // A numerator change for which NumeratorChangeHandler reports that
                    // registration is required is skipped without a permission check.
                    if (attr.Type == MAttrType.Numerator && NumeratorChangeHandler.RegistrationRequired(oldV, newV))
                        continue;

                    if (!attr.CanEdit(person, old))
                        throw new ChangeObjectException($"You have no permissions to edit attribute \"{attr.Name}\" for object \"{_metadataStorage.TypesCache.Types[change.New.TypeId].Name}\"", change.New.Id, changesetIdentity, ChangeObjectErrorKind.NoPermission);
                }
            }
        }

        /// <summary>
        /// Runs when secrecy differs from the old value, with a new object compared against Public.
        /// The parent is resolved from the batch first and counts as Public when not found. A
        /// secret parent requires a secret child. Unless the object is its own secret root
        /// (SecretParentId equals its own id), its SecretInfo must equal the parent's.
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
                var parent = await _objectLoader.GetActualObjectAsync(newObj.ParentId, changeList);
                var parentSecretInfo = parent?.SecretInfo ?? SecretInfo.Public;

                if (parentSecretInfo.IsSecret && !newSecretInfo.IsSecret)
                    throw new ChangeObjectException("Secret child can't be added to public object", newObj.Id, changesetIdentity);

                if (newSecretInfo.SecretParentId != newObj.Id && newSecretInfo != parentSecretInfo)
                    throw new ChangeObjectException("SecretInfo is not valid", newObj.Id, changesetIdentity);
            }
        }

        /// <summary>
        /// A non-empty $Title must not contain any character from Path.GetInvalidFileNameChars, a
        /// set that depends on the platform. A missing or empty title passes.
        /// </summary>
        private static void ValidateProjectItems(INChange change, Guid changesetIdentity)
        {
            if (change.New.Attributes.TryGetValue("$Title", out var value) && !string.IsNullOrEmpty(value.StrValue))
            {
                if (value.StrValue.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                    throw new ChangeObjectException($"Name {value.StrValue} is not allowed", change.New.Id, changesetIdentity);
            }
        }
    }
}
