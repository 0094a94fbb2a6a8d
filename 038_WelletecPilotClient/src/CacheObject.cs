/*
 * Takes a snapshot of an IObject at construction, copying its identity, attributes, relations,
 * children, file lists and state into get-only properties, so later reads do not go back to the
 * source object; Files is the only property with a public setter. The constructor also picks
 * SelectedSnapshot: the actual file snapshot when the caller marks the object as actual, otherwise
 * the first previous snapshot whose files match the actual ones. Equality and hashing use only Id
 * and ParentId, so two copies of the same object under the same parent act as the same dictionary
 * key even if their other data differ.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client
{
    public class CacheObject : ICacheObject
    {
        private readonly string _title;

        /// <summary>
        /// Id decides first; ParentId only matters when the Ids match, so the same Id under a
        /// different parent, or under Guid.Empty for none, counts as a different entry.
        /// </summary>
        protected bool Equals(CacheObject other)
        {
            if (Id.Equals(other.Id))
            {
                return ParentId.Equals(other.ParentId);
            }
            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiplication wrap on overflow instead of throwing in a
                // checked build; multiplying Id's hash by 397 before the XOR means swapping Id and
                // ParentId generally gives a different hash.
                return (Id.GetHashCode() * 397) ^ ParentId.GetHashCode();
            }
        }

        public Guid Id { get; private set; }
        public IReadOnlyList<INFile> Files { get; set; }
        public bool IsInRecycleBin { get; private set; }
        public IReadOnlyCollection<DRelation> Relations { get; private set; }
        public int TypeId { get; private set; }
        public INType Type { get; private set; }
        public IReadOnlyDictionary<string, object> Attributes { get; private set; }
        public IReadOnlyCollection<INFilesSnapshot> FilesSnapshots { get; private set; }
        public INFilesSnapshot SelectedSnapshot { get; private set; }
        public IReadOnlyCollection<DChild> Children { get; private set; }
        public DataState DataState { get; private set; }
        public DateTime Created { get; private set; }
        public bool IsDeleted { get; private set; }
        public Guid ParentId { get; private set; }
        public INObject DObject { get; private set; }
        public bool IsActual { get; private set; }

        public CacheObject(IObject obj, bool isActual)
        {
            // A null source leaves every property at its default: Guid.Empty ids, zero TypeId,
            // null collections and false flags.
            if (obj == null)
                return;

            IsActual = isActual;
            if (obj.Source != null)
            {
                DObject = obj.Source;
                TypeId = obj.Source.TypeId;
            }

            Id = obj.Id;
            IsInRecycleBin = obj.IsInRecycleBin;
            // Files lists the actual snapshot's files, or is null when there is no actual
            // snapshot, which also skips the snapshot search below.
            Files = obj.ActualFileSnapshot != null ? new ReadOnlyCollection<INFile>(obj.ActualFileSnapshot.Files.ToList()) : null;

            if (IsActual && obj.ActualFileSnapshot != null)
            {
                SelectedSnapshot = obj.ActualFileSnapshot;
            }
            else if (Files != null) 
            {
                // Example: Files holds A and B, and the previous snapshots are [C] then [A, B];
                // the first fails SequenceEqual, the second matches in order and is taken. With no
                // match SelectedSnapshot stays null.
                foreach (var previousFileSnapshot in obj.PreviousFileSnapshots.Where(previousFileSnapshot => Files.SequenceEqual(previousFileSnapshot.Files)))
                {
                    SelectedSnapshot = previousFileSnapshot;
                    break;
                }
            }
           
            // Each attribute's wrapper is unpacked to its inner Value; Attributes is null when the
            // source has none.
            Attributes = obj.Attributes?.ToDictionary(x => x.Key, x => x.Value.Value);
            Relations = obj.Relations.ToList();
            FilesSnapshots = obj.PreviousFileSnapshots;
            Type = obj.Type;
            Children = obj.Children.ToList();
            Created = obj.Created;
            IsDeleted = obj.IsDeleted;
            DataState = obj.DataState;
            // Guid.Empty stands for no parent and still takes part in equality and hashing.
            ParentId = obj.Parent != null ? obj.Parent.Id  : Guid.Empty;
            _title = obj.Title;
        }
        
        public string GetTitle()
        {
            return _title;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so a subclass instance never equals a plain
            // CacheObject with the same ids.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((CacheObject)obj);
        }
    }
}
