/*
 * Accumulates pending edits to one stored object as a pair of snapshots: `_change.Old` holds the
 * prior values of whatever was touched, and `_change.New` holds the values meant to replace them.
 * Editing methods read prior values from `_obj`, copy them into Old where needed, write the new
 * value into New, and set `_isDirty` when something changed. Relation edits also open the target
 * object through `_modifier` and apply a mirrored relation with the same Id there. File methods
 * write content through an `IFileStorageProvider` and can add or replace files in the actual
 * version or in an earlier one. `GetNewObject` merges the pair with `_obj` so later steps see the
 * edited state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Welletec.Pilot.Common.Utils;
using static Welletec.Pilot.Core.ImmutableExtensions;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    /// <summary>
    /// Every builder method returns the same instance so calls can be chained. None of them writes
    /// to `_obj`; all edits go into `_change` or, for relations, into the builders of other
    /// objects.
    /// </summary>
    public class ObjectChangeBuilder : IObjectChangeBuilder, IChangeHost
    {
        /// <summary>
        /// The object as it was loaded. Prior values are read from here, so edits made earlier
        /// through this builder are not visible through it.
        /// </summary>
        protected readonly INObject _obj;
        /// <summary>
        /// Old starts as a copy of what was loaded (possibly reduced) and only grows as entries are
        /// recorded. New starts as Old's clone and carries every edit.
        /// </summary>
        protected DChange _change;
        /// <summary>
        /// Ids passed to `DeleteFile`, exposed through `DeletedFileIds` whether or not a matching
        /// file was found.
        /// </summary>
        private readonly List<Guid> _deletedFileIds = new List<Guid>();
        /// <summary>
        /// Taken from the backend at construction and may be null; `CreateFile` only stores through
        /// it when it is set.
        /// </summary>
        private readonly IFileStorageHandler _fileStorageHandler;
        protected readonly IModifierBackend _backend;
        /// <summary>
        /// Used to open other objects for editing, so relation changes can be mirrored on the
        /// related object.
        /// </summary>
        private readonly IModifierBase _modifier;
        /// <summary>
        /// Set by any method that changes something; `CreateNew` starts with it set.
        /// </summary>
        private bool _isDirty;

        /// <summary>
        /// Starts a change for an object that is not stored yet. Only New is set and the whole
        /// object counts as the change, so `GetNewObject` returns New directly and the builder is
        /// dirty from the start.
        /// </summary>
        public static ObjectChangeBuilder CreateNew(DObject obj, IModifierBackend backend, IModifierBase modifier)
        {
            var change = new DChange { New = obj };
            return new ObjectChangeBuilder(obj, change, backend, modifier) { _isDirty = true };
        }

        /// <summary>
        /// Starts a change for an existing object. In the default minimal form, Old keeps only
        /// identity, parent, secrecy, creation data, state and the actual file snapshot.
        /// Attributes, relations, children, access and older snapshots start empty in both Old and
        /// New, and the editing methods copy the touched prior entries into Old from `_obj` on
        /// demand. With `isMinimalistic` false, Old is the full DTO.
        /// </summary>
        public static ObjectChangeBuilder EditExisting(INObject obj, IModifierBackend backend, IModifierBase modifier, bool isMinimalistic = true, bool isDirty = false)
        {
            var oldDto = obj.Dto;

            if (isMinimalistic)
            {
                var minimal = new DObject
                {
                    Id = obj.Id,
                    TypeId = obj.TypeId,
                    ParentId = obj.ParentId,
                    SecretInfo = obj.SecretInfo,
                    Created = obj.Created,
                    CreatorId = obj.CreatorId
                };

                // Copies into the instances the new DTO already owns, rather than sharing the
                // object's own state and snapshot objects.
                obj.StateInfo.AssignTo(minimal.StateInfo);
                obj.ActualFileSnapshot.AssignTo(minimal.ActualFileSnapshot);

                oldDto = minimal;
            }

            // New is a clone of Old, so edits to New leave the recorded prior values untouched.
            var change = new DChange(oldDto, oldDto.Clone());
            return new ObjectChangeBuilder(obj, change, backend, modifier, isDirty);
        }

        protected ObjectChangeBuilder(INObject obj, DChange change, IModifierBackend backend, IModifierBase modifier, bool isDirty = false)
        {
            _obj = obj;
            _change = change;
            _fileStorageHandler = backend.GetFileStorageHandler();
            _backend = backend;
            _modifier = modifier;
            _isDirty = isDirty;
        }

        /// <summary>
        /// Read from New, so these reflect pending `SetTypeId` and `SetParent` calls rather than
        /// the loaded values.
        /// </summary>
        public Guid Id
        {
            get { return _change.New.Id; }
        }

        public int TypeId
        {
            get { return _change.New.TypeId; }
        }

        public Guid ParentId
        {
            get { return _change.New.ParentId; }
        }

        public bool IsDirty
        {
            get { return _isDirty; }
        }

        INChange IChangeHost.Change
        {
            get { return _change; }
        }

        public IEnumerable<Guid> DeletedFileIds
        {
            get { return _deletedFileIds; }
        }

        /// <summary>
        /// Appends to New without checking for an existing entry, and records nothing in Old.
        /// </summary>
        public IObjectChangeBuilder AddChild(Guid childId, int typeId)
        {
            _change.New.Children.Add(new DChild { ObjectId = childId, TypeId = typeId });
            _isDirty = true;
            return this;
        }

        /// <summary>
        /// Appends to New as given, with no duplicate check; `AddRelations` does its own filtering
        /// before calling this.
        /// </summary>
        public IObjectChangeBuilder AddRelation(DRelation relation)
        {
            _change.New.Relations.Add(relation);
            _isDirty = true;
            return this;
        }

        /// <summary>
        /// Looks up the relation in the loaded object, so a relation added by this builder earlier
        /// cannot be removed through this method. When found, Old gets the relation (once) and New
        /// loses it. Unknown ids leave the builder unchanged.
        /// </summary>
        public IObjectChangeBuilder RemoveRelationById(Guid relationId)
        {
            var relation = _obj.Relations.FirstOrDefault(x => x.Id == relationId);
            // `DRelation` is compared with its default value, which is what `FirstOrDefault`
            // yields when nothing matched.
            if (!relation.Equals(default(DRelation)))
            {
                if (_change.Old != null && !_change.Old.Relations.Contains(relation))
                    _change.Old.Relations.Add(relation);
                _change.New.Relations.Remove(relation);
                _isDirty = true;
            }

            return this;
        }

        public IObjectChangeBuilder ClearRelations(RelationType relationType)
        {
            var relations = _obj.Relations.Where(x => x.Type == relationType).ToList(); 
            if (relations.Any())
            {
                // Old is filled only when it holds no relation of this type yet, so repeated calls
                // do not record the same relations twice.
                if (_change.Old != null && _change.Old.Relations.All(x => x.Type != relationType))
                    _change.Old.Relations.AddRange(relations);
                _isDirty = true;
            }
            // Runs even when the loaded object had none of this type, clearing relations of this
            // type that were added to New by this builder; in that case the builder is not marked
            // dirty.
            _change.New.Relations.RemoveAll(x => x.Type == relationType);
            return this;
        }

        public IObjectChangeBuilder ClearRelations()
        {
            var relations = _obj.Relations.ToList(); 
            if (relations.Any())
            {
                // Old receives all loaded relations only if it holds none yet; after any single
                // relation was recorded, it is not filled again.
                if (_change.Old != null && !_change.Old.Relations.Any())
                    _change.Old.Relations.AddRange(relations);
                _isDirty = true;
            }
            _change.New.Relations.Clear();
            return this;
        }

        /// <summary>
        /// Always marks the builder dirty, even when the child was absent. Old records the child
        /// once, keyed by its object id.
        /// </summary>
        public IObjectChangeBuilder RemoveChild(Guid childId, int typeId)
        {
            if (_change.Old != null && _change.Old.Children.All(x => x.ObjectId != childId))
                _change.Old?.Children.Add(childId, typeId);

            _change.New.Children.Remove(childId);
            _isDirty = true;
            return this;
        }

        public IObjectChangeBuilder SetParent(Guid parentId)
        {
            _change.New.ParentId = parentId;
            _isDirty = true;
            return this;
        }

        /// <summary>
        /// With no Old (a new object), only New is cleared and the dirty flag is left as it was.
        /// Otherwise every loaded attribute key is recorded in Old before New is cleared.
        /// </summary>
        public IObjectChangeBuilder ClearAttributes()
        {
            if (_change.Old != null)
            {
                foreach (var attr in _obj.Attributes)
                {
                    // Each key gets a fresh `Guid` value in Old, replacing any prior value already
                    // recorded there by `SetAttribute`.
                    _change.Old.Attributes[attr.Key] = Guid.NewGuid();
                    _isDirty = true;
                }
            }

            _change.New.Attributes.Clear();
            return this;
        }

        /// <summary>
        /// Applies each pair through `SetAttribute`, so unchanged values are skipped one by one.
        /// </summary>
        public IObjectChangeBuilder SetAttributes(IEnumerable<KeyValuePair<string, DValue>> attributes)
        {
            foreach (var attr in attributes)
                SetAttribute(attr.Key, attr.Value);
            return this;
        }

        public IObjectChangeBuilder SetAttribute(string key, DValue value)
        {
            // `&&` binds tighter than `||`: the prior value comes from Old when Old already holds
            // the key, and otherwise from the loaded object. Example: the loaded object has "A" =
            // 5 and a minimal Old lacks "A", so oldValue is 5 from `_obj`.
            var setResult = _change.Old != null && _change.Old.Attributes.TryGetValue(key, out var oldValue) ||
                            _obj.Attributes.TryGetValue(key, out oldValue);

            // Setting "A" to 5 again does nothing and leaves the builder clean. Setting it to 6
            // records 5 in Old and writes 6 into New. A key with no prior value is written to New
            // only.
            if (!setResult || !oldValue.Equals(value))
            {
                if (_change.Old != null && setResult)
                    _change.Old.Attributes[key] = oldValue;
                // The comparison above uses the value as passed, while New stores it after date
                // conversion.
                _change.New.Attributes[key] = SetToUniversalTimeIfNeeded(value);
                _isDirty = true;
            }

            return this;
        }

        /// <summary>
        /// Converts a date value to UTC with `DateTime.ToUniversalTime`. A `Utc` kind is kept as
        /// is, while `Local` and `Unspecified` are shifted from local time. `DateTime.MaxValue` and
        /// non-date values are returned unchanged.
        /// </summary>
        internal static DValue SetToUniversalTimeIfNeeded(DValue value)
        {
            if (value.DateValue != null && value.DateValue.Value != DateTime.MaxValue)
            {
                return value.DateValue.Value.ToUniversalTime();
            }

            return value;
        }

        /// <summary>
        /// Acts only when the loaded object has the attribute. Old records the key and New drops
        /// it.
        /// </summary>
        public IObjectChangeBuilder RemoveAttribute(string name)
        {
            if (_obj.Attributes.ContainsKey(name))
            {
                if (_change.Old != null)
                    _change.Old.Attributes[name] = string.Empty;
                _change.New.Attributes.Remove(name);
                _isDirty = true;
            }
            return this;
        }

        /// <summary>
        /// Sets three attributes under fixed keys through `SetAttributes`, so a value equal to the
        /// current one is skipped. The context id is stored as its string form.
        /// </summary>
        public IObjectChangeBuilder SetSmartFolderAttributes(string title, string searchCriteria, Guid context)
        {
            const string TitleAttr = "SmartFolderTitle 3AE3FFC8-A776-4E61-87D0-FFD8B50CBBA8";
            const string SearchAttr = "SearchCriteria 52F6E73A-D736-49CD-8807-5AD955506A37";
            const string SearchContextObjectAttr = "SearchContextObjectId 257E6DB2-F3A3-4231-83D4-DB57C3FF059E";

            var attrs = new[]
            {
                new KeyValuePair<string, DValue>(SearchAttr, searchCriteria),
                new KeyValuePair<string, DValue>(TitleAttr, title),
                new KeyValuePair<string, DValue>(SearchContextObjectAttr, context.ToString()),
            };

            return SetAttributes(attrs);
        }

        /// <summary>
        /// The record's grantor is the main position of the current person. `typeIds` and the other
        /// defaults are passed on unchanged to the DTO's own `AddAccessRecord`.
        /// </summary>
        public IObjectChangeBuilder AddAccessRecord(int positionId,
                                                    AccessLevel level,
                                                    DateTime validThrough,
                                                    AccessInheritance inheritance = AccessInheritance.None,
                                                    AccessType type = AccessType.Allow,
                                                    int[] typeIds = null)
        {
            var grant = _backend.CurrentPerson().MainPosition();

            _change.New.AddAccessRecord(positionId, level, validThrough, grant, inheritance, type, typeIds);
            _isDirty = true;
            return this;
        }

        /// <summary>
        /// The predicate runs against the loaded object's access records, not New. Matches are
        /// added to Old without repeats and removed from New; no match leaves the builder
        /// unchanged.
        /// </summary>
        public IObjectChangeBuilder RemoveAccessRecords(Func<AccessRecord, bool> predicate)
        {
            var toRemove = _obj.Access.Where(predicate).ToList();
            if (toRemove.Any())
            {
                _change.Old?.Access.AddDistinct(toRemove);
                _change.New.Access.RemoveAll(toRemove);
                _isDirty = true;
            }
            return this;
        }

        /// <summary>
        /// Making the object secret stamps New's id, the current person's main position and the
        /// current UTC time. Clearing secrecy sets `SecretInfo.Public`.
        /// </summary>
        public IObjectChangeBuilder SetIsSecret(bool value)
        {
            _change.New.SecretInfo = value
                ? new SecretInfo(_change.New.Id, _backend.CurrentPerson().MainPosition(), DateTime.UtcNow)
                : SecretInfo.Public;
            _isDirty = true;
            return this;
        }

        /// <summary>
        /// Does nothing when New is null; otherwise the same as `SetIsSecret(false)`.
        /// </summary>
        public IObjectChangeBuilder MakePublic()
        {
            if (_change.New == null) return this;

            SetIsSecret(false);
            return this;
        }

        /// <summary>
        /// Does nothing when New is null; otherwise the same as `SetIsSecret(true)`.
        /// </summary>
        public IObjectChangeBuilder MakeSecret()
        {
            if (_change.New == null) return this;

            SetIsSecret(true);
            return this;
        }

        /// <summary>
        /// Records a lock request by the current person in New's state; `Unlock` below sets the
        /// state back to `Alive` the same way.
        /// </summary>
        public IObjectChangeBuilder Lock()
        {
            var person = _backend.CurrentPerson();
            _change.New.StateInfo.SetState(ObjectState.LockRequested, person);
            _isDirty = true;
            return this;
        }

        public IObjectChangeBuilder Unlock()
        {
            var person = _backend.CurrentPerson();
            _change.New.StateInfo.SetState(ObjectState.Alive, person);
            _isDirty = true;
            return this;
        }

        /// <summary>
        /// Dirty only when `Add` reports the person was not already in New's subscriber set.
        /// </summary>
        public IObjectChangeBuilder AddSubscriber(int personId)
        {
            if (_change.New.Subscribers.Add(personId))
                _isDirty = true;
            return this;
        }

        /// <summary>
        /// Decided by the loaded subscribers: Old gets the person and New drops them. A person
        /// added by this builder but not loaded is left in place.
        /// </summary>
        public IObjectChangeBuilder RemoveSubscriber(int personId)
        {
            if (_obj.Subscribers.Contains(personId))
            {
                _change.Old?.Subscribers.Add(personId);
                _change.New.Subscribers.Remove(personId);
                _isDirty = true;
            }
            return this;
        }

        /// <summary>
        /// Stamps the state with the current person, as `Lock` and `Unlock` do for their fixed
        /// states.
        /// </summary>
        public IObjectChangeBuilder SetState(ObjectState newState)
        {
            var person = _backend.CurrentPerson();

            _change.New.StateInfo.SetState(newState, person);
            _isDirty = true;
            return this;
        }

        /// <summary>
        /// Turns deferred numerator values into final ones. For each numerator attribute of the
        /// object's type whose loaded value starts with `NumeratorDescription.Deferred`, the prefix
        /// is cut off and the rest is set through `SetAttribute`. Example: prefix + "X" becomes
        /// "X".
        /// </summary>
        public IObjectChangeBuilder RegisterNumerators()
        {
            // `First` throws when the backend has no type with this object's TypeId.
            var type = _backend.GetTypes().First(x => x.Key == TypeId);

            foreach (var typeAttr in type.Value.Attributes)
            {
                if (typeAttr.Type != MAttrType.Numerator) continue;
                // Reads the loaded attributes, so a deferred value set on New by this builder is
                // not processed.
                if (!_obj.Attributes.TryGetValue(typeAttr.Name, out var value)) continue;
                if (value == null) continue;
                if (!value.StrValue.StartsWith(NumeratorDescription.Deferred)) continue;

                var numerator = value.StrValue.Substring(NumeratorDescription.Deferred.Length);
                SetAttribute(typeAttr.Name, numerator);
            }

            return this;
        }

        /// <summary>
        /// Only the first matching file of New's actual snapshot gets the request; earlier
        /// snapshots are not searched. With no match, nothing changes.
        /// </summary>
        public IObjectChangeBuilder AddSignatureRequest(Predicate<INFile> findFile, DSignatureRequest signatureRequest)
        {
            var file = _change.New.ActualFileSnapshot.Files.FirstOrDefault(x => findFile.Invoke(x));
            if (file != null)
            {
                file.SignatureRequests.Add(signatureRequest);
                _isDirty = true;
            }

            return this;
        }

        /// <summary>
        /// Unlike `AddSignatureRequest`, this covers every matching file of the actual snapshot and
        /// adds up the removals. The builder becomes dirty only when the total is above zero.
        /// </summary>
        public IObjectChangeBuilder RemoveSignatureRequest(Predicate<INFile> findFile, Predicate<DSignatureRequest> findSignatureRequest, out int removedSignatureRequestsCount)
        {
            var files = _change.New.ActualFileSnapshot.Files.Where(x => findFile.Invoke(x)).ToList();

            removedSignatureRequestsCount = 0;

            foreach (var toRemoveFile in files)
            {
                removedSignatureRequestsCount += toRemoveFile.SignatureRequests.RemoveAll(findSignatureRequest);
            }

            if (removedSignatureRequestsCount > 0)
                _isDirty = true;

            return this;
        }

        /// <summary>
        /// Replaces the whole request list of the first matching file in the actual snapshot.
        /// </summary>
        public IObjectChangeBuilder SetSignatureRequests(Predicate<INFile> findFile, IEnumerable<DSignatureRequest> signatureRequests)
        {
            var file = _change.New.ActualFileSnapshot.Files.FirstOrDefault(f => findFile.Invoke(f));
            if (file != null)
            {
                file.SignatureRequests.Clear();
                file.SignatureRequests.AddRange(signatureRequests);
                _isDirty = true;
            }

            return this;
        }

        /// <summary>
        /// Appends a sign to a request found by id among all files of New's actual snapshot.
        /// </summary>
        public IObjectChangeBuilder SetSignToSignatureRequest(Guid requestId, string sign)
        {
            // A null or empty sign throws before any lookup.
            if (string.IsNullOrEmpty(sign))
                throw new ArgumentNullException(nameof(sign));

            var request = _change.New.ActualFileSnapshot.Files.SelectMany(x => x.SignatureRequests)
                                                              .FirstOrDefault(s => s.Id == requestId);
            // An unknown request id throws instead of being ignored, unlike the predicate-based
            // methods above; the three setters below follow the same rule.
            if (request == null)
                throw new InvalidOperationException("No matching SpotId found");

            request.Signs.Add(sign);

            _isDirty = true;

            return this;
        }

        public IObjectChangeBuilder SetPublicKeyOidToSignatureRequest(Guid requestId, string publicKeyOid)
        {
            var request = _change.New.ActualFileSnapshot.Files.SelectMany(x => x.SignatureRequests)
                .FirstOrDefault(s => s.Id == requestId);
            if (request == null)
                throw new InvalidOperationException("No matching SpotId found");

            request.PublicKeyOid = publicKeyOid;

            _isDirty = true;

            return this;
        }

        public IObjectChangeBuilder SetLastSignCadesTypeToSignatureRequest(Guid requestId, CadesType cadesType)
        {
            var request = _change.New.ActualFileSnapshot.Files.SelectMany(x => x.SignatureRequests)
                                    .FirstOrDefault(s => s.Id == requestId);
            if (request == null)
                throw new InvalidOperationException("No matching SpotId found");

            request.LastSignCadesType = cadesType;

            _isDirty = true;

            return this;
        }

        public IObjectChangeBuilder SetIsAdvancementRequiredToSignatureRequest(Guid requestId, bool isAdvancementNeeded)
        {
            var request = _change.New.ActualFileSnapshot.Files.SelectMany(x => x.SignatureRequests)
                                    .FirstOrDefault(s => s.Id == requestId);
            if (request == null)
                throw new InvalidOperationException("No matching SpotId found");

            request.IsAdvancementRequired = isAdvancementNeeded;

            _isDirty = true;

            return this;
        }

        public IObjectChangeBuilder SetTypeId(int typeId)
        {
            _change.New.TypeId = typeId;
            _isDirty = true;
            return this;
        }

        public IObjectChangeBuilder SetCreatorId(int personId)
        {
            _change.New.CreatorId = personId;
            _isDirty = true;
            return this;
        }

        public IObjectChangeBuilder SetCreated(DateTime created)
        {
            _change.New.Created = created;
            _isDirty = true;
            return this;
        }

        /// <summary>
        /// The history item id is assigned once; later calls keep the first id and do not change
        /// the dirty flag.
        /// </summary>
        public IObjectChangeBuilder SaveHistoryItem()
        {
            if (_change.HistoryItemId == Guid.Empty)
            {
                _change.HistoryItemId = Guid.NewGuid();
                _isDirty = true;
            }
            return this;
        }

        /// <summary>
        /// Marks the change for saving even when no edit was made.
        /// </summary>
        public IObjectChangeBuilder ForceIsDirty()
        {
            _isDirty = true;
            return this;
        }

        /// <summary>
        /// Only the first matching file of the actual snapshot gets the id.
        /// </summary>
        public IObjectChangeBuilder AddInjectedFile(Predicate<INFile> findFile, Guid injectedFileId)
        {
            var file = _change.New.ActualFileSnapshot.Files.FirstOrDefault(x => findFile.Invoke(x));
            if (file != null)
            {
                file.InjectedFiles.Add(injectedFileId);
                _isDirty = true;
            }

            return this;
        }

        /// <summary>
        /// Links this object to another object's version in both directions with one shared
        /// relation id. This side points at `fileId` at version `fileCreated`; the other side
        /// points back at this object's actual snapshot date as it is when the call is made.
        /// </summary>
        public IObjectChangeBuilder CopyRelation(Guid fileId, DateTime fileCreated, DRelation relationToCopy)
        {
            var guidRelationForFile = Guid.NewGuid();

            AddRelation(new DRelation
            {
                Id = guidRelationForFile,
                TargetId = fileId,
                Type = RelationType.Custom,
                VersionId = fileCreated,
                Name = relationToCopy.Name,
                SourceRelationId = relationToCopy.SourceRelationId != Guid.Empty 
                    ? relationToCopy.SourceRelationId
                    : relationToCopy.Id
            });    
            
            // The other object is opened through the modifier, so its half of the link is saved
            // with that object's own change.
            var moveWorker = _modifier.EditObject(fileId);

            moveWorker.AddRelation(new DRelation
            {
                Id = guidRelationForFile,
                TargetId = Id,
                Type = RelationType.Custom,
                VersionId = ((IChangeHost) this).Change.New.ActualFileSnapshot.Created,
                Name = relationToCopy.Name,
                SourceRelationId = relationToCopy.SourceRelationId != Guid.Empty 
                    ? relationToCopy.SourceRelationId
                    : relationToCopy.Id
            });

            return this;
        }

        /// <summary>
        /// Looks for the snapshot by its creation date in the merged object, actual snapshot
        /// included. A missing snapshot or file returns quietly without marking the builder dirty.
        /// </summary>
        public IObjectChangeBuilder SetFileState(Guid fileId, Guid toStateId, DateTime snapshotCreated)
        {
            var obj = GetNewObject();

            var fileSnapshot = obj.AllSnapshots().FirstOrDefault(x => x.Created == snapshotCreated);
            if (fileSnapshot == null) 
                return this;

            var file = fileSnapshot.Files.FirstOrDefault(f => f.Id == fileId);
            if (file == null) 
                return this;

            // The file is cloned and the clone gets the new state, so the merged object's instance
            // is not edited in place.
            var replaceFile = file.Clone();
            
            replaceFile.StateId = toStateId;
            
            ReplaceFile(fileSnapshot.Created, fileId, replaceFile);

            _isDirty = true;

            return this;
        }

        /// <summary>
        /// `CreateFile` adds the document's additional files before returning, so they land in the
        /// actual snapshot ahead of this file, and the first of them already triggers the dating
        /// below.
        /// </summary>
        public INFile AddFile(IDocumentInfo document, IFileStorageProvider fileStorageProvider)
        {
            var file = CreateFile(document, fileStorageProvider);
            // An undated snapshot reads as empty (CreateSnapshot would drop its files): a new
            // object's first version is dated, and given the object's creator, when its first
            // file comes in.
            if (_change.New.ActualFileSnapshot.IsEmpty())
            {
                _change.New.ActualFileSnapshot.Created = GetEffectiveCreated();
                _change.New.ActualFileSnapshot.CreatorId = _change.New.CreatorId;
            }
            _change.New.ActualFileSnapshot.AddFile(file.Dto, file.CreatorId);
            return file;
        }

        /// <summary>
        /// Adds a file to the version dated `snapshotCreated`, checked against the merged object's
        /// history and actual snapshot; an unknown date throws.
        /// </summary>
        public INFile AddFileInSnapshot(DateTime snapshotCreated, IDocumentInfo document, IFileStorageProvider fileStorageProvider)
        {
            var obj = GetNewObject();

            var snapshot = obj.PreviousFileSnapshots.Append(obj.ActualFileSnapshot).FirstOrDefault(s => s.Created == snapshotCreated);
            if (snapshot == null)
                throw new InvalidOperationException($"Snapshot with timestamp = {snapshotCreated.Ticks} not found");

            // When the date is the actual version's, the regular `AddFile` path handles it.
            if (_change.New.ActualFileSnapshot.Created == snapshotCreated)
                return AddFile(document, fileStorageProvider);

            // Passing the date sends the additional files to the same earlier version.
            var file = CreateFile(document, fileStorageProvider, snapshotCreated);

            // An earlier version already copied into New is edited directly. Otherwise the loaded
            // version is cloned into Old (once) as the prior value and into New with the file
            // added.
            var previousSnapshot = _change.New.PreviousFileSnapshots.FirstOrDefault(s => s.Created == snapshotCreated);
            if (previousSnapshot != null)
            {
                // Files in earlier versions are added by the current person with the document's
                // creation time as their date.
                previousSnapshot.AddFile(file.Dto, _backend.CurrentPerson().Id, document.CreationTimeUtc);
            }
            else
            {
                var snap = _obj.PreviousFileSnapshots.First(s => s.Created == snapshotCreated).Dto;
                if (_change.Old?.PreviousFileSnapshots.All(s => s.Created != snapshotCreated) == true)
                    _change.Old.PreviousFileSnapshots.Add(snap.Clone());

                var newSnap = snap.Clone();
                newSnap.AddFile(file.Dto, _backend.CurrentPerson().Id, document.CreationTimeUtc);
                _change.New.PreviousFileSnapshots.Add(newSnap);
            }

            _isDirty = true;

            return file;
        }

        /// <summary>
        /// Adds a file whose content is already stored. Each body date must be set, the MD5 must
        /// not have both parts zero, and the name and body id must be present; otherwise
        /// `ArgumentOutOfRangeException` names the failing field.
        /// </summary>
        public INFile AddExistingFile(DFile file)
        {
            if (file.Body.Created == DateTime.MinValue) throw new ArgumentOutOfRangeException(nameof(file), "file.Body.Created");
            if (file.Body.Accessed == DateTime.MinValue) throw new ArgumentOutOfRangeException(nameof(file), "file.Body.Accessed");
            if (file.Body.Modified == DateTime.MinValue) throw new ArgumentOutOfRangeException(nameof(file), "file.Body.Modified");
            if (file.Body.Md5.Part1 == 0 && file.Body.Md5.Part2 == 0) throw new ArgumentOutOfRangeException(nameof(file), "MD5 parts");
            if (string.IsNullOrEmpty(file.Name)) throw new ArgumentOutOfRangeException(nameof(file), "Name is EMPTY");
            if (file.Body.Id == default(Guid)) throw new ArgumentOutOfRangeException(nameof(file), "ID is NULL");

            // Unlike `AddFile`, an empty actual snapshot is not given a date here.
            _change.New.ActualFileSnapshot.AddFile(file, _backend.CurrentPerson().Id);

            HandleFileReuse(file);

            _isDirty = true;

            return file;
        }

        /// <summary>
        /// When the file's body id already appears in an earlier version of the loaded object, the
        /// first such version is cloned into Old and New unless a version with that date is there
        /// already. Each list is then re-sorted with `HistoryComparer`. Without Old, the `== false`
        /// test fails and only New is updated.
        /// </summary>
        private void HandleFileReuse(DFile file)
        {
            var prev = _obj.PreviousFileSnapshots.FirstOrDefault(x => x.Files.Any(f => f.Id == file.Body.Id));
            if (prev != null)
            {
                if (_change.Old?.PreviousFileSnapshots.Any(x => x.Created == prev.Created) == false)
                {
                    _change.Old.PreviousFileSnapshots.Add(prev.Dto.Clone());
                    _change.Old.PreviousFileSnapshots.Sort(new HistoryComparer());
                }
                if (_change.New?.PreviousFileSnapshots.Any(x => x.Created == prev.Created) == false)
                {
                    _change.New.PreviousFileSnapshots.Add(prev.Dto.Clone());
                    _change.New.PreviousFileSnapshots.Sort(new HistoryComparer());
                }
            }
        }

        /// <summary>
        /// Registers content already present in the provider under `id`, so no new storage id is
        /// made and nothing is put through the storage handler. Size comes from the stream length.
        /// </summary>
        public INFile AddLocalFile(Guid id, string name, DateTime created, DateTime accessed, DateTime modified, IFileStorageProvider fileStorageProvider)
        {
            var person = _backend.CurrentPerson().Id;

            using (Stream stream = fileStorageProvider.Open(id))
            {
                var file = CreateFileAndBody(id, stream.Length, stream.ComputeMd5(1048576), created, accessed, modified, name, person);
                // Dated, and given the object's creator, as AddFile does a new object's first version.
                if (_change.New.ActualFileSnapshot.IsEmpty())
                {
                    _change.New.ActualFileSnapshot.Created = GetEffectiveCreated();
                    _change.New.ActualFileSnapshot.CreatorId = _change.New.CreatorId;
                }
                _change.New.ActualFileSnapshot.AddFile(file, person);
                _isDirty = true;
                return file;
            }
        }

        /// <summary>
        /// Replaces a file in the version dated `snapshotCreated`. Both the version and the file
        /// must exist in the merged object, or `InvalidOperationException` is thrown.
        /// </summary>
        public INFile ReplaceFileInSnapshot(DateTime snapshotCreated, Guid fileToReplace, IDocumentInfo document, IFileStorageProvider fileStorageProvider)
        {
            var obj = GetNewObject();

            var snapshot = obj.PreviousFileSnapshots.Append(obj.ActualFileSnapshot).FirstOrDefault(s => s.Created == snapshotCreated);
            if (snapshot == null)
                throw new InvalidOperationException($"Snapshot with timestamp = {snapshotCreated.Ticks} not found");
            if (snapshot.Files.All(f => f.Id != fileToReplace))
                throw new InvalidOperationException($"File with id = {fileToReplace} not found in the snapshots");

            // No date is passed here, so any additional files of the document go to the actual
            // snapshot, not to the version being edited.
            var newFile = CreateFile(document, fileStorageProvider);

            ReplaceFile(snapshotCreated, fileToReplace, newFile);

            // Replacing a file also requests a history item.
            SaveHistoryItem();

            return newFile;
        }

        /// <summary>
        /// Uses the same three cases as `AddFileInSnapshot`: the actual version, an earlier version
        /// already in New, or an earlier version first copied from the loaded object into Old and
        /// New.
        /// </summary>
        private void ReplaceFile(DateTime snapshotCreated, Guid fileToReplace, INFile newFile)
        {   
            if (_change.New.ActualFileSnapshot.Created == snapshotCreated)
            {
                _change.New.ActualFileSnapshot.ReplaceFile(fileToReplace, newFile.Dto);
            }
            else
            {
                var previousSnapshot = _change.New.PreviousFileSnapshots.FirstOrDefault(s => s.Created == snapshotCreated);
                if (previousSnapshot != null)
                {
                    previousSnapshot.ReplaceFile(fileToReplace, newFile.Dto);
                }
                else
                {
                    // `First` throws if the loaded object has no version with this date.
                    var snap = _obj.PreviousFileSnapshots.First(s => s.Created == snapshotCreated).Dto;
                    if (_change.Old?.PreviousFileSnapshots.All(s => s.Created != snapshotCreated) == true)
                        _change.Old.PreviousFileSnapshots.Add(snap.Clone());

                    snap = snap.Clone();
                    snap.ReplaceFile(fileToReplace, newFile.Dto);
                    _change.New.PreviousFileSnapshots.Add(snap);
                }
            }
        }

        /// <summary>
        /// Archives the actual version into New's history and opens an empty one dated after it.
        /// Reason, creator and file list of the actual snapshot are reset.
        /// </summary>
        public IObjectChangeBuilder CreateSnapshot(string reason)
        {
            if (_change.New.ActualFileSnapshot.IsEmpty())
            {
                // Creating dummy snapshot for nicer history
                _change.New.PreviousFileSnapshots.Add(new DFilesSnapshot { CreatorId = _change.New.CreatorId, Created = _change.New.Created });
            }
            else
            {
                // A clone is archived, so clearing the files below leaves the archived copy
                // intact.
                _change.New.PreviousFileSnapshots.Add(_change.New.ActualFileSnapshot.Clone());
            }

            // Dated after the archive step, so `GetEffectiveCreated` sees the version just
            // archived and the new date comes after it.
            _change.New.ActualFileSnapshot.Created = GetEffectiveCreated();
            _change.New.ActualFileSnapshot.Reason = reason ?? string.Empty;
            _change.New.ActualFileSnapshot.CreatorId = _backend.CurrentPerson().Id;
            _change.New.ActualFileSnapshot.Files.Clear();


            _isDirty = true;

            return this;
        }

        /// <summary>
        /// Opens a new actual version holding `files`, then re-links custom relations that pointed
        /// at this object's version `versionDate` to the new version.
        /// </summary>
        public IObjectChangeBuilder MakeSnapshotActual(string reason, IEnumerable<DFile> files, DateTime versionDate)
        {
            // Materialized once, because the sequence is read twice below.
            files = files.ToList();

            CreateSnapshot(reason);
            _change.New.ActualFileSnapshot.AddFiles(files, _backend.CurrentPerson().Id);
            foreach (var file in files)
            {
                HandleFileReuse(file);
            }

            // Relations are taken from the loaded object. Targets the backend cannot find are
            // skipped.
            var relations = _obj.Relations.Where(x => x.Type == RelationType.Custom);
            foreach (var relation in relations)
            {
                var objWithBackRelation = _backend.GetObject(relation.TargetId);
                if (objWithBackRelation == null)
                    continue;

                // Picks the target's custom relations back to this object at `versionDate`; each
                // is copied to link the target's current version with this object's new one.
                var relationsToCopyCurrentFileBack =
                    objWithBackRelation.Relations
                        .Where(x => x.TargetId == _change.New.Id && x.Type == RelationType.Custom &&
                                    x.VersionId == versionDate).ToList();

                foreach (var relationToCopy in relationsToCopyCurrentFileBack)
                {
                    CopyRelation(objWithBackRelation.Id, objWithBackRelation.ActualFileSnapshot.Created, relationToCopy);
                }
            }
            _isDirty = true;

            return this;
        }

        /// <summary>
        /// Now, or later than every snapshot in the history.
        /// </summary>
        private DateTime GetEffectiveCreated()
        {
            var now = DateTime.UtcNow;

            if (!_change.New.PreviousFileSnapshots.Any())
                return now;

            var lastCreated = _change.New.PreviousFileSnapshots.Max(x => x.Created);

            // Example: if the latest archived version is 12:00:05.000 and now is 12:00:03, the
            // result is 12:00:05.001; if now is 12:00:10, now is used. With no history, now is
            // returned.
            return lastCreated < now ? now : lastCreated.AddMilliseconds(1);
        }

        /// <summary>
        /// Removes every file of the actual snapshot with this body id; earlier versions are not
        /// touched.
        /// </summary>
        public void DeleteFile(Guid fileId)
        {
            _change.New.ActualFileSnapshot.Files.RemoveAll(x => x.Body.Id == fileId);
            _deletedFileIds.Add(fileId);
            _isDirty = true;
        }

        /// <summary>
        /// For an edited object the change is applied over the loaded object; for a new one, New
        /// itself is the object.
        /// </summary>
        public INObject GetNewObject()
        {
            return _change.Old != null
               ? Change.ApplyTo(_obj, _change)
               : _change.New;
        }

        /// <summary>
        /// Relates this object to each id not yet related with this type in the merged object, and
        /// mirrors each new relation on its target. A null list is ignored.
        /// </summary>
        public IObjectChangeBuilder AddRelations(IEnumerable<Guid> relatedObjectIds, RelationType relationType)
        {
            if (relatedObjectIds == null) return this;

            var obj = GetNewObject();
            var current = obj.Relations.Where(x => x.Type == relationType).ToList();
            var ids = relatedObjectIds.ToList();
            var relations = ids.Where(x => current.All(a => a.TargetId != x)).Select(x =>
            {
                // The target is read from the backend so the relation's version is the target's
                // actual snapshot date.
                var existedObj = _backend.GetObject(x);
                return new DRelation
                {
                    Id = Guid.NewGuid(),
                    TargetId = existedObj.Id,
                    Type = relationType,
                    VersionId = existedObj.ActualFileSnapshot.Created
                };
            }).ToList();

            foreach (var nr in relations)
            {
                AddRelation(nr);
                // The mirror reuses the relation's id, which is what lets `RemoveRelations` remove
                // both halves.
                AddBackRelation(obj.Id, nr);
                _isDirty = true;
            }

            return this;
        }

        /// <summary>
        /// Removes relations of this type whose target is in the list from both this object and the
        /// target's side, by the shared id.
        /// </summary>
        public IObjectChangeBuilder RemoveRelations(IEnumerable<Guid> relatedObjectIds, RelationType relationType)
        {
            var obj = GetNewObject();
            var current = obj.Relations.Where(x => x.Type == relationType).ToList();
            var toRemove = current.Where(x => relatedObjectIds.Contains(x.TargetId)).ToList();
            foreach (var rel in toRemove)
            {
                // Goes through `RemoveRelationById`, which only finds relations of the loaded
                // object.
                RemoveRelationById(rel.Id);
                RemoveBackRelation(obj.Id, rel);
                _isDirty = true;
            }
            return this;
        }

        /// <summary>
        /// Writes the document's content into the provider under a new id and builds a file record
        /// for it; the record is not placed in any snapshot here. Zero (`MinValue`) timestamps
        /// throw first.
        /// </summary>
        private INFile CreateFile(IDocumentInfo document, IFileStorageProvider fileStorageProvider, DateTime? snapshotCreated = null)
        {
            if (document.LastWriteTimeUtc == DateTime.MinValue)
                throw new ArgumentOutOfRangeException(nameof(document), "document.LastWriteTimeUtc");

            if (document.CreationTimeUtc == DateTime.MinValue)
                throw new ArgumentOutOfRangeException(nameof(document), "document.CreationTimeUtc");

            if (document.LastAccessTimeUtc == DateTime.MinValue)
                throw new ArgumentOutOfRangeException(nameof(document), "document.LastAccessTimeUtc");

            using (var stream = document.GetStream())
            {
                var guid = Guid.NewGuid();

                // Rewinds so the whole stream is copied even if it was read before.
                stream.Position = 0;

                Md5 md5;
                DFile file;
                using (var target = fileStorageProvider.Create(guid))
                {
                    using (var crypto = new MD5CryptoServiceProvider())
                    {
                        // Copies and hashes in one pass, so the MD5 matches the stored bytes.
                        md5 = stream.CopyToAndHashNew(target, crypto, 32768, null);
                    }
                }

                // Read after the copy; the record takes its size from the stream's length.
                file = CreateFileAndBody(guid, stream.Length, md5, document.CreationTimeUtc, document.LastAccessTimeUtc,
                    document.LastWriteTimeUtc, document.Name, _backend.CurrentPerson().Id);

                // Blocks until the storage handler has taken the file.
                _fileStorageHandler?.PutFile(file, fileStorageProvider).GetAwaiter().GetResult();

                // Each additional file is wrapped in a new `DocumentInfo` and added through the
                // public methods, either to the given earlier version or to the actual one.
                foreach (var additionalFile in document.AdditionalFiles)
                {
                    if (snapshotCreated.HasValue)
                        AddFileInSnapshot(snapshotCreated.Value, new DocumentInfo(additionalFile, null, null, null, null, null, null), fileStorageProvider);
                    else
                        AddFile(new DocumentInfo(additionalFile, null, null, null, null, null, null), fileStorageProvider);
                }

                _isDirty = true;

                return file;
            }
        }

        /// <summary>
        /// Opens the target through the modifier and adds the reverse relation with the same id,
        /// type, name and version.
        /// </summary>
        private void AddBackRelation(Guid sourceId, DRelation relation)
        {
            var modifier = _modifier.EditObject(relation.TargetId);
            modifier.AddRelation(new DRelation
            {
                Id = relation.Id,
                TargetId = sourceId,
                Type = relation.Type,
                Name = relation.Name,
                VersionId = relation.VersionId
            });
        }

        /// <summary>
        /// Removes the target's relation that shares this relation's id.
        /// </summary>
        private void RemoveBackRelation(Guid sourceId, DRelation relation)
        {
            var modifier = _modifier.EditObject(relation.TargetId);
            modifier.RemoveRelationById(relation.Id);
        }

        /// <summary>
        /// Builds the file record and its body from the given values; nothing is stored.
        /// </summary>
        private static DFile CreateFileAndBody(Guid id, long size, Md5 md5, DateTime created, DateTime accessed, DateTime modified, string name, int person)
        {
            return new DFile
            {
                Name = name,
                Body = new DFileBody
                {
                    Id = id,
                    Accessed = accessed,
                    Created = created,
                    Modified = modified,
                    Size = size,
                    Md5 = md5
                },
                CreatorId = person
            };
        }
    }
}
