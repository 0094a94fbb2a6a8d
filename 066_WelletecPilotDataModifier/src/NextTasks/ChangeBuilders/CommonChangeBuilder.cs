namespace Welletec.Pilot.DataModifier.NextTasks.ChangeBuilders
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Welletec.Pilot.DataClasses;

    /// <summary>
    /// Collects the edits of one task, stage or workflow object into its pending change. Old keeps
    /// the stored values of what is touched, New the edited ones, so only the difference is sent.
    /// A change without Old creates the object and counts as a change from the start.
    /// </summary>
    internal class CommonChangeBuilder : ICommonChangeBuilder
    {
        protected readonly INObject _obj;
        protected readonly DChange _change;
        private readonly ICommonModifier _modifier;
        private bool _isDirty;

        protected CommonChangeBuilder(INObject obj, DChange change, ICommonModifier modifier)
        {
            _obj = obj;
            _change = change;
            _modifier = modifier;
            _isDirty = change.Old == null;
        }

        /// <summary>
        /// Opens a stored object for editing. Old and New start with identity, secrecy, state, the
        /// actual file snapshot and relations only; attributes and children are added to them as
        /// they are edited.
        /// </summary>
        public static CommonChangeBuilder EditExisting(DObject obj, ICommonModifier modifier)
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
            obj.StateInfo.AssignTo(minimal.StateInfo);
            obj.ActualFileSnapshot.AssignTo(minimal.ActualFileSnapshot);
            minimal.Relations.AddRange(obj.Relations);

            var change = new DChange(minimal, minimal.Clone());
            return new CommonChangeBuilder(obj, change, modifier);
        }

        public Guid Id
        {
            get { return _change.New.Id; }
        }

        public bool IsDirty
        {
            get { return _isDirty; }
        }

        INChange IChangeHost.Change
        {
            get { return _change; }
        }

        /// <summary>
        /// Task objects carry no files of their own here, so nothing is ever deleted.
        /// </summary>
        public IEnumerable<Guid> DeletedFileIds
        {
            get { return Enumerable.Empty<Guid>(); }
        }

        public bool AnyChanges()
        {
            return _isDirty;
        }

        /// <summary>
        /// The first original value is kept in Old; a value equal to the current one changes
        /// nothing.
        /// </summary>
        public ICommonChangeBuilder SetAttribute(string name, DValue value)
        {
            var setResult = _change.Old != null && _change.Old.Attributes.TryGetValue(name, out var oldValue) ||
                            _obj.Attributes.TryGetValue(name, out oldValue);

            if (!setResult || !oldValue.Equals(value))
            {
                if (_change.Old != null && setResult)
                    _change.Old.Attributes[name] = oldValue;
                _change.New.Attributes[name] = ObjectChangeBuilder.SetToUniversalTimeIfNeeded(value);
                _isDirty = true;
            }

            return this;
        }

        public ICommonChangeBuilder SetAttributes(IEnumerable<KeyValuePair<string, DValue>> attributes)
        {
            foreach (var attr in attributes)
                SetAttribute(attr.Key, attr.Value);
            return this;
        }

        /// <summary>
        /// A stored value goes to Old so the removal shows in the diff; a value set earlier in
        /// this change is simply dropped from New.
        /// </summary>
        public ICommonChangeBuilder RemoveAttribute(string name)
        {
            var isStored = _obj.Attributes.TryGetValue(name, out var storedValue);
            if (isStored && _change.Old != null && !_change.Old.Attributes.ContainsKey(name))
                _change.Old.Attributes[name] = storedValue;

            if (_change.New.Attributes.Remove(name) || isStored && _change.Old != null)
                _isDirty = true;

            return this;
        }

        public ICommonChangeBuilder ClearAttributes()
        {
            if (_change.Old != null)
            {
                foreach (var attr in _obj.Attributes)
                {
                    if (!_change.Old.Attributes.ContainsKey(attr.Key))
                        _change.Old.Attributes[attr.Key] = attr.Value;
                    _isDirty = true;
                }
            }

            if (_change.New.Attributes.Any())
                _isDirty = true;
            _change.New.Attributes.Clear();
            return this;
        }

        public ICommonChangeBuilder SetParent(Guid parentId)
        {
            _change.New.ParentId = parentId;
            _isDirty = true;
            return this;
        }

        public ICommonChangeBuilder AddChild(Guid childId, int typeId)
        {
            _change.New.Children.Add(new DChild { ObjectId = childId, TypeId = typeId });
            _isDirty = true;
            return this;
        }

        public ICommonChangeBuilder RemoveChild(Guid childId, int typeId)
        {
            if (_change.Old != null && _change.Old.Children.All(x => x.ObjectId != childId))
                _change.Old.Children.Add(childId, typeId);

            _change.New.Children.Remove(childId);
            _isDirty = true;
            return this;
        }

        public ICommonChangeBuilder AddRelation(DRelation relation)
        {
            _change.New.Relations.Add(relation);
            _isDirty = true;
            return this;
        }

        /// <summary>
        /// A stored relation is recorded in Old once; the relation is dropped from New whether it
        /// was stored or added in this change.
        /// </summary>
        public ICommonChangeBuilder RemoveRelationById(Guid relationId)
        {
            var relation = _obj.Relations.FirstOrDefault(x => x.Id == relationId);
            var isStored = !relation.Equals(default(DRelation));
            if (isStored && _change.Old != null && !_change.Old.Relations.Contains(relation))
                _change.Old.Relations.Add(relation);

            if (_change.New.Relations.RemoveAll(x => x.Id == relationId) > 0 || isStored)
                _isDirty = true;

            return this;
        }

        /// <summary>
        /// 1 lets the finished object complete its parent, 0 leaves the parent as it is.
        /// </summary>
        public ICommonChangeBuilder SetAutocompleteParent(bool value)
        {
            return SetAttribute(SystemTaskAttributes.AUTO_COMPLETE_PARENT, value ? 1L : 0L);
        }

        /// <summary>
        /// With an Old baseline New is only partial, so it is merged onto the stored object.
        /// </summary>
        public INObject GetNewObject()
        {
            return _change.Old != null
                ? Change.ApplyTo(_obj, _change)
                : _change.New;
        }

        /// <summary>
        /// Makes the given objects the attachments: each gets a relation stamped with its actual
        /// snapshot and a back relation with the same id. Attachments no longer listed lose both.
        /// A null list changes nothing; objects that could not be loaded (null) are skipped.
        /// </summary>
        public ICommonChangeBuilder SetAttachments(IEnumerable<INObject> attachments)
        {
            if (attachments == null)
                return this;

            var newAttachments = attachments.Where(x => x != null).ToList();
            var current = GetNewObject().Relations.Where(x => x.Type == RelationType.TaskAttachments).ToList();

            foreach (var relation in current.Where(r => newAttachments.All(a => a.Id != r.TargetId)))
            {
                RemoveRelationById(relation.Id);
                _modifier.EditObject(relation.TargetId).RemoveRelationById(relation.Id);
            }

            foreach (var attachment in newAttachments.Where(a => current.All(r => r.TargetId != a.Id)))
            {
                var relation = new DRelation
                {
                    Id = Guid.NewGuid(),
                    TargetId = attachment.Id,
                    Type = RelationType.TaskAttachments,
                    VersionId = attachment.ActualFileSnapshot.Created
                };
                AddRelation(relation);
                _modifier.EditObject(attachment.Id).AddRelation(new DRelation
                {
                    Id = relation.Id,
                    TargetId = Id,
                    Type = relation.Type,
                    VersionId = relation.VersionId
                });
            }

            return this;
        }
    }
}
