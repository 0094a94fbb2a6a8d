/*
 * Builds a change to a stored object from two states. New holds added or changed values, and Old
 * records what is to be removed. CreateNew leaves Old null, so every removal method that writes
 * through Old? does nothing for a brand-new object. Fluent methods edit New or add entries to Old,
 * and the file methods write content into file storage and note the new body ids. GetNewObject
 * previews the result, and IChangeHost exposes the change and the new file ids to the code that
 * submits it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client
{
    public class ObjectChangeBuilder : IObjectChangeBuilder, IChangeHost
    {
        /// <summary>
        /// The given DObject itself becomes New, so later builder calls modify that instance
        /// directly.
        /// </summary>
        public static ObjectChangeBuilder CreateNew(DObject obj, IBackend backend)
        {
            var change = new DChange() { New = obj };
            return new ObjectChangeBuilder(obj, change, backend);
        }

        public static ObjectChangeBuilder EditExisting(INObject obj, IBackend backend)
        {
            // Only id, type, parent and secrecy are copied, plus state and the current file
            // snapshot below. Attributes, relations, children and access are left out, so New
            // starts as a partial state to be applied over _obj.
            var clone = new DObject()
            {
                Id = obj.Id,
                TypeId = obj.TypeId,
                ParentId = obj.ParentId,
                SecretInfo = obj.SecretInfo
            };
            obj.StateInfo.AssignTo(clone.StateInfo);
            obj.ActualFileSnapshot.AssignTo(clone.ActualFileSnapshot);
            // The change gets the partial copy and a clone of it, so both sides start equal
            // without being the same instance.
            var change = new DChange(clone, clone.Clone());
            return new ObjectChangeBuilder(obj, change, backend);
        }

        /// <summary>
        /// The object being edited; for CreateNew this is the new DObject itself. The removal
        /// methods and RegisterNumerators read its current data.
        /// </summary>
        private readonly INObject _obj;
        /// <summary>
        /// Body ids of files whose content this builder wrote or registered in storage;
        /// AddExistingFile does not add to it.
        /// </summary>
        private readonly List<Guid> _newFileIds = new List<Guid>();
        private DChange _change;
        private readonly IBackend _backend;

        private ObjectChangeBuilder(INObject obj, DChange change, IBackend backend)
        {
            _obj = obj;
            _change = change;
            _backend = backend;
        }

        /// <summary>
        /// Read from New, so SetParent and SetTypeId show up here at once.
        /// </summary>
        public Guid Id => _change.New.Id;

        public int TypeId => _change.New.TypeId;

        public Guid ParentId => _change.New.ParentId;

        DChange IChangeHost.Change => _change;

        IEnumerable<Guid> IChangeHost.NewFileIds => _newFileIds;

        public IObjectChangeBuilder AddChild(Guid childId, int typeId)
        {
            _change.New.Children.Add(new DChild { ObjectId = childId, TypeId = typeId });
            return this;
        }

        public IObjectChangeBuilder AddRelation(DRelation relation)
        {
            _change.New.Relations.Add(relation);
            return this;
        }

        public IObjectChangeBuilder AddRelations(IEnumerable<DRelation> relations)
        {
            foreach(DRelation r in relations)
                AddRelation(r);
            return this;
        }

        public IObjectChangeBuilder RemoveRelationById(Guid relationId)
        {
            // A relation from the object's current list whose id matches is copied into Old to
            // mark it for removal; New is left unchanged.
            var relation = _obj.Relations.FirstOrDefault(x => x.Id == relationId);
            if (!relation.Equals(default(DRelation)))
                _change.Old?.Relations.Add(relation);
            return this;
        }

        public IObjectChangeBuilder ClearRelations(RelationType relationType)
        {
            // Marks every current relation of this type for removal. Relations added to New
            // earlier in this builder are not touched.
            _change.Old?.Relations.AddRange(_obj.Relations.Where(x => x.Type == relationType));
            return this;
        }

        public IObjectChangeBuilder RemoveChild(Guid childId, int typeId)
        {
            // Only records the removal in Old; a child with this id added to New earlier stays
            // there.
            _change.Old?.Children.Add(childId, typeId);
            return this;
        }

        public IObjectChangeBuilder SetParent(Guid parentId)
        {
            _change.New.ParentId = parentId;
            return this;
        }

        public IObjectChangeBuilder ClearAttributes()
        {
            if (_change.Old != null)
            {
                // Each attribute the object has now is marked in Old with an empty value. New is
                // then emptied, so attributes set before this call are dropped too.
                foreach (var pair in _obj.Attributes)
                    _change.Old.Attributes[pair.Key] = string.Empty;
            }

            _change.New.Attributes.Clear();
            return this;
        }

        public IObjectChangeBuilder SetAttributes(IEnumerable<KeyValuePair<string, DValue>> attributes)
        {
            foreach (var pair in attributes)
                SetAttribute(pair.Key, pair.Value);
            return this;
        }

        public IObjectChangeBuilder SetAttribute(string key, DValue value)
        {
            // Assigns through the indexer, so setting the same key twice keeps the last value.
            _change.New.Attributes[key] = value;
            return this;
        }

        public IObjectChangeBuilder RemoveAttribute(string name)
        {
            // Marks the name in Old with an empty value. A value set in New for the same name is
            // not removed.
            _change.Old?.Attributes.Add(name, string.Empty);
            return this;
        }

        public IObjectChangeBuilder SetSmartFolderAttributes(string title, string searchCriteria, Guid context)
        {
            // The keys carry fixed identifiers after their readable names. The values are strings
            // converted to DValue, and the context id is passed as its string form.
            var attributes = new[]
            {
                new KeyValuePair<string, DValue>("SearchCriteria 52F6E73A-D736-49CD-8807-5AD955506A37", searchCriteria),
                new KeyValuePair<string, DValue>("SmartFolderTitle 3AE3FFC8-A776-4E61-87D0-FFD8B50CBBA8", title),
                new KeyValuePair<string, DValue>("SearchContextObjectId 257E6DB2-F3A3-4231-83D4-DB57C3FF059E", context.ToString()),
            };
            return SetAttributes(attributes);
        }

        public IObjectChangeBuilder ImproveAccessRights(int organisationUnit, AccessLevel accessLevel)
        {
            // The current person's main position is passed to Share as the position making the
            // change.
            _change.New.Share(organisationUnit, accessLevel, _backend.CurrentPerson().MainPosition());
            return this;
        }


        public IObjectChangeBuilder SetAccessRights(int positionId, AccessLevel level, DateTime validThrough, bool isInheritable)
        {
            var updatedBy = _backend.CurrentPerson().MainPosition();
            if (isInheritable)
                _change.New.Share(positionId, level, validThrough, updatedBy, isInheritable: true);
            else
                _change.New.Share(positionId, level, validThrough, updatedBy, isInheritable: false);

            return this;
        }

        public IObjectChangeBuilder RemoveAccess(int positionId)
        {
            // ToList captures the matching entries once. The same list then goes into Old without
            // duplicates and is removed from New.
            var toRemove = _obj.Access.Where(x => x.OrgUnitId == positionId).ToList();
            _change.Old?.Access.AddDistinct(toRemove);
            _change.New.Access.RemoveAll(toRemove);
            return this;
        }

        public IObjectChangeBuilder RemoveAllDirectiveAccessRights(int positionId)
        {
            // Unlike RemoveAccess, this only marks entries in Old and leaves New's access list as
            // it is.
            var toRemove = _obj.DirectiveAccess().Where(x => x.OrgUnitId == positionId);
            _change.Old?.Access.AddDistinct(toRemove);
            return this;
        }

        public IObjectChangeBuilder SetIsSecret(bool value)
        {
            // A secret object records its own id, the current person's main position and the
            // current UTC time. Passing false resets it to SecretInfo.Public.
            _change.New.SecretInfo = value ? new SecretInfo(_change.New.Id, _backend.CurrentPerson().MainPosition(), DateTime.UtcNow) : SecretInfo.Public;
            return this;
        }

        public IObjectChangeBuilder MakePublic()
        {
            // Returns without change when New is null; SetIsSecret itself has no such check.
            if (_change.New == null)
                return this;

            SetIsSecret(false);
            return this;
        }

        public IObjectChangeBuilder MakeSecret()
        {
            if (_change.New == null)
                return this;

            SetIsSecret(true);
            return this;
        }

        public IObjectChangeBuilder Lock()
        {
            // Requests the lock in the current person's name and subscribes that person to the
            // object.
            var person = _backend.CurrentPerson();
            _change.New.StateInfo.SetState(ObjectState.LockRequested, person);
            AddSubscriber(person.Id);
            return this;
        }

        public IObjectChangeBuilder Unlock()
        {
            var person = _backend.CurrentPerson();
            // Returns the state to Alive; the subscription added by Lock is kept.
            _change.New.StateInfo.SetState(ObjectState.Alive, person);
            return this;
        }

        public IObjectChangeBuilder AddSubscriber(int personId)
        {
            _change.New.Subscribers.Add(personId);
            return this;
        }

        public IObjectChangeBuilder RemoveSubscriber(int personId)
        {
            _change.New.Subscribers.Remove(personId);
            return this;
        }

        public IObjectChangeBuilder SetState(ObjectState newState)
        {
            var person = _backend.CurrentPerson();
            _change.New.StateInfo.SetState(newState, person);
            return this;
        }

        public IObjectChangeBuilder RegisterNumerators()
        {
            // Finds the type by TypeId, which is read from New, so an earlier SetTypeId counts.
            // First throws if the backend has no such type.
            var type = _backend.GetTypes().First(x => x.Key == TypeId);
            foreach (var attrName in type.Value.Attributes)
            {
                DValue dValue;
                // Only numerator attributes present on the stored object are checked; values set
                // through this builder are not read.
                if (attrName.Type != MAttrType.Numerator || !_obj.Attributes.TryGetValue(attrName.Name, out dValue)) continue;

                // A value made of the deferred marker followed by text is replaced in New by that
                // text. For example, the marker followed by "15" becomes "15".
                if (dValue != null && dValue.StrValue.StartsWith(NumeratorDescription.Deferred))
                {
                    var number = dValue.StrValue.Substring(NumeratorDescription.Deferred.Length);
                    SetAttribute(attrName.Name, number);
                }

            }

            return this;
        }

        public IObjectChangeBuilder AddSignature(Predicate<INFile> findFile, DSignature signature)
        {
            // Only the first file the predicate matches gets the signature; when no file matches,
            // nothing changes.
            _change.New.ActualFileSnapshot.Files.FirstOrDefault(x => findFile(x))?.Signatures.Add(signature);
            return this;
        }

        public IObjectChangeBuilder SetSignatures(Predicate<INFile> findFile, IEnumerable<DSignature> signatures)
        {
            // Replaces the whole signature list of the first matching file; when nothing matches,
            // every file is left unchanged.
            var file = _change.New.ActualFileSnapshot.Files.FirstOrDefault(f => findFile(f));
            if (file != null)
            {
                file.Signatures.Clear();
                file.Signatures.AddRange(signatures);
            }
            return this;
        }

        public IObjectChangeBuilder SetSign(Guid requestId, string sign)
        {
            // Searches the signatures of all current files for this id and throws when none has
            // it.
            var signature = _change.New.ActualFileSnapshot.Files.SelectMany(x => x.Signatures).FirstOrDefault(s => s.Id == requestId) ??
                            throw new InvalidOperationException("No matching SpotId found");

            signature.Sign = sign;
            return this;
        }

        public IObjectChangeBuilder SetTypeId(int typeId)
        {
            _change.New.TypeId = typeId;
            return this;
        }

        public IObjectChangeBuilder SetCreatorId(int personId)
        {
            _change.New.CreatorId = personId;
            return this;
        }

        public IObjectChangeBuilder SetCreated(DateTime created)
        {
            _change.New.Created = created;
            return this;
        }

        public INFile AddFile(IDocumentInfo document, IFileStorage fileStorage)
        {
            // All three timestamps must be set, and DateTime.MinValue, the default, counts as
            // unset.
            if (document.LastWriteTime == DateTime.MinValue)
                throw new ArgumentOutOfRangeException();

            if (document.CreationTime == DateTime.MinValue)
                throw new ArgumentOutOfRangeException();

            if (document.LastAccessTime == DateTime.MinValue)
                throw new ArgumentOutOfRangeException();

            // Rewinds to 0 so the content is copied from its start even if the stream was read
            // before; this needs a seekable stream.
            using (var stream = document.GetStream())
            {
                var id = Guid.NewGuid();
                stream.Position = 0;
                string md5;
                // Writes the content into storage under a fresh id and computes its MD5 in the
                // same pass. The storage stream is closed before the file record is built.
                using (var destinationStream = fileStorage.Create(id))
                using (var hashAlgorithm = new System.Security.Cryptography.MD5CryptoServiceProvider())
                    md5 = stream.CopyToAndHash(destinationStream, hashAlgorithm);

                var dfileBody = new DFileBody
                {
                    Id = id,
                    Size = stream.Length,
                    Md5 = md5,
                    Modified = document.LastWriteTime,
                    Created = document.CreationTime,
                    Accessed = document.LastAccessTime,
                };
                var dfile = new DFile
                {
                    Name = document.Name,
                    Body = dfileBody,
                };


                // The file joins New's current snapshot under the current person, and its id is
                // recorded as new content for IChangeHost.
                _change.New.ActualFileSnapshot.AddFile(dfile, _backend.CurrentPerson().Id);
                _newFileIds.Add(id);
                return dfile;
            }
        }

        /// <summary>
        /// For content already in storage under this id, nothing is copied. Size and MD5 are read
        /// from the stored data, and no timestamp check is made.
        /// </summary>
        public INFile AddLocalFile(Guid id, string name, DateTime created, DateTime accessed, DateTime modified, IFileStorage fileStorage)
        {
            DFile dfile;
            using (var dataStream = fileStorage.Open(id))
            {
                dfile = new DFile()
                {
                    Name = name,
                    Body = new DFileBody()
                    {
                        Id = id,
                        Accessed = accessed,
                        Created = created,
                        Modified = modified,
                        Size = dataStream.Length,
                        Md5 = FileHelper.ComputeMD5(dataStream)
                    }
                };
            }


            _change.New.ActualFileSnapshot.AddFile(dfile, _backend.CurrentPerson().Id);
            _newFileIds.Add(id);
            return dfile;
        }

        public INFile AddExistingFile(DFile file, IFileStorage fileStorage)
        {
            // The record must be complete (timestamps, MD5, name and body id) because nothing is
            // computed here. Its id is not added to the new file ids.
            if (file.Body.Created == DateTime.MinValue)
                throw new ArgumentOutOfRangeException();

            if (file.Body.Accessed == DateTime.MinValue)
                throw new ArgumentOutOfRangeException();

            if (file.Body.Modified == DateTime.MinValue)
                throw new ArgumentOutOfRangeException();

            if (string.IsNullOrEmpty(file.Body.Md5))
                throw new ArgumentOutOfRangeException();

            if (string.IsNullOrEmpty(file.Name))
                throw new ArgumentOutOfRangeException();

            if (file.Body.Id == default(Guid))
                throw new ArgumentOutOfRangeException();

            _change.New.ActualFileSnapshot.AddFile(file, _backend.CurrentPerson().Id);

            return file;
        }

        public IObjectChangeBuilder CreateSnapshot(string reason)
        {
            // Archives the current snapshot. When it holds nothing, a placeholder stamped with the
            // object's creator and creation time is archived instead.
            if (_change.New.ActualFileSnapshot.IsEmpty())
            {
                _change.New.PreviousFileSnapshots.Add(new DFilesSnapshot()
                {
                    CreatorId = _change.New.CreatorId,
                    Created = _change.New.Created
                });
            }
            else
            {
                _change.New.PreviousFileSnapshots.Add(_change.New.ActualFileSnapshot.Clone());
            }
            
            // The reset snapshot gets a time later than every archived one, plus the given reason
            // and the current person, and its file list is then emptied.
            _change.New.ActualFileSnapshot.Created = GetEffectiveCreated();
            _change.New.ActualFileSnapshot.Reason = reason;
            _change.New.ActualFileSnapshot.CreatorId = _backend.CurrentPerson().Id;
            _change.New.ActualFileSnapshot.Files.Clear();

            return this;
        }

        public IObjectChangeBuilder MakeSnapshotActual(string reason, IEnumerable<DFile> files)
        {
            CreateSnapshot(reason);
            // The files go into the fresh, empty snapshot made just above, so they replace the
            // previous files rather than joining them.
            _change.New.ActualFileSnapshot.AddFiles(files, _backend.CurrentPerson().Id);
            return this;
        }

        /// <summary>
        /// Keeps snapshot times strictly increasing even when the clock lags. With no archived
        /// snapshots it returns now. If the latest archived time is 10:00:00.000 and now is
        /// 09:59:59, it returns 10:00:00.001; if now is later, it returns now.
        /// </summary>
        private DateTime GetEffectiveCreated()
        {
            var now = DateTime.UtcNow;
            if (!_change.New.PreviousFileSnapshots.Any())
                return now;

            var created = _change.New.PreviousFileSnapshots.Max(x => x.Created);

            return created < now ? now : created.AddMilliseconds(1);
        }

        public void DeleteFile(Guid fileId)
        {
            // Removes every current file with this body id, and an unknown id does nothing. Stored
            // content and the new-file id list are not touched.
            _change.New.ActualFileSnapshot.Files.RemoveAll(x => x.Body.Id == fileId);
        }

        public INObject GetNewObject()
        {
            // For a new object, New is the whole object. For an edit, the partial New and the
            // removals in Old are combined with _obj through Change.ApplyTo.
            return _change.Old == null ? _change.New : Change.ApplyTo(_obj, _change);
        }
    }

    public static class ObjectChangeBuilderExtensions
    {
        /// <summary>
        /// Matches by name: the first current file called filename is deleted by its body id, and
        /// then the document is added. The new file takes document.Name, not filename.
        /// </summary>
        public static INFile AddOrReplaceFile(this IObjectChangeBuilder builder, IDocumentInfo document, string filename, IFileStorage fileStorage)
        {
            var oldDfile = builder.Change.New.ActualFileSnapshot.Files.FirstOrDefault(x => x.Name == filename);
            if (oldDfile != null)
                builder.DeleteFile(oldDfile.Body.Id);

            return builder.AddFile(document, fileStorage);
        }

        /// <summary>
        /// Deletes by body id whether or not such a file exists, then adds the document; the added
        /// file gets a new id, not fileId.
        /// </summary>
        public static INFile AddOrReplaceFile(this IObjectChangeBuilder builder, IDocumentInfo document, Guid fileId, IFileStorage fileStorage)
        {
            builder.DeleteFile(fileId);
            return builder.AddFile(document, fileStorage);
        }
    }

}
