/*
 * Builds a read-only view of a repository object for document display. The constructors copy id,
 * files, attributes, relations, children and state flags from an INObject, and choose which file
 * snapshot the view shows. The title is computed lazily from the object and its type, then cached.
 * Two instances are equal when Id and ParentId match, and GetHashCode combines the same two
 * values. The static helpers pick the file to display.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.ClientCore.Extensions;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client
{
    public class DocumentObject : IDocumentObject
    {
        private string _title;

        public DocumentObject(IObject obj, bool isActual)
            : this(obj.Source, obj.Type, isActual)
        {
            // Seeding the cache means GetTitle returns this title without computing it from
            // DObject.
            _title = obj.Title;
        }

        public DocumentObject(INObject obj, INType type, bool isActual)
        {
            // With a null object every property keeps its default value, so Files, Attributes and
            // DObject stay null.
            if (obj == null)
                return;
            
            IsActual = isActual;
            DObject = obj;
            Id = obj.Id;
            IsInRecycleBin = obj.StateInfo.State == ObjectState.InRecycleBin;
            Files = obj.ActualFileSnapshot != null ? new ReadOnlyCollection<INFile>(obj.ActualFileSnapshot.Files.ToList()) : null;
            // An actual view shows the current snapshot. Otherwise SelectedSnapshot is the first
            // previous snapshot whose files equal the current file list in the same order, and it
            // stays null when none matches.
            if (IsActual && obj.ActualFileSnapshot != null)
            {
                SelectedSnapshot = obj.ActualFileSnapshot;
            }
            else if (Files != null)
            {
                foreach (var previousFileSnapshot in obj.PreviousFileSnapshots.Where(previousFileSnapshot => Files.SequenceEqual(previousFileSnapshot.Files)))
                {
                    SelectedSnapshot = previousFileSnapshot;
                    break;
                }
            }
            // Attributes stay null when the object has none; ToDictionary throws if two attributes
            // share a key.
            Attributes = obj.Attributes?.FixToLocalDateTimeAttributes().ToDictionary(x => x.Key, x => x.Value.Value);
            Relations = obj.Relations.ToList();
            PreviousFileSnapshots = obj.PreviousFileSnapshots;
            Type = type;
            Children = obj.Children.ToList();
            Created = obj.Created;
            IsDeleted = obj.StateInfo.State == ObjectState.DeletedPermanently;
            ParentId = obj.ParentId;
        }

        public Guid Id { get; private set; }
        public IReadOnlyList<INFile> Files { get; set; }
        public bool IsInRecycleBin { get; private set; }
        public IReadOnlyCollection<DRelation> Relations { get; private set; }
        public INType Type { get; private set; }
        public IReadOnlyDictionary<string, object> Attributes { get; private set; }
        public IReadOnlyCollection<INFilesSnapshot> PreviousFileSnapshots { get; private set; }
        public INFilesSnapshot SelectedSnapshot { get; private set; }
        public IReadOnlyCollection<DChild> Children { get; private set; }
        public DateTime Created { get; private set; }
        public bool IsDeleted { get; private set; }
        public Guid ParentId { get; private set; }
        public INObject DObject { get; private set; }
        public bool IsActual { get; private set; }

        public INFile SavableMainFile
        {
            get
            {
                return Files == null ? null : GetFirstToDisplayFile(Files.ToArray());
            }
        }

        public string GetTitle()
        {
            return _title ?? (_title = DObject.GetTitle(Type));
        }

        protected bool Equals(DocumentObject other)
        {
            return Id.Equals(other.Id) && ParentId.Equals(other.ParentId);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The exact-type check means a subclass instance never equals a DocumentObject with
            // the same ids.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((DocumentObject)obj);
        }

        public static INFile GetDisplayedFile(IEnumerable<INFile> files)
        {
            return files.ToList().GetDisplayedFile();
        }

        public static INFile GetFirstToDisplayFile(IList<INFile> files)
        {
            // Falls back to the first file when no displayed file is found, so the result is null
            // only for an empty list.
            return GetDisplayedFile(files) ?? files.FirstOrDefault();
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiplication by 397 wrap on overflow instead of throwing in
                // checked builds.
                return (Id.GetHashCode() * 397) ^ ParentId.GetHashCode();
            }
        }
    }
}
