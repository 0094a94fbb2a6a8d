using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// One version of an object's files: the files themselves with when, by whom and why the
    /// version was made.
    /// </summary>
    [ProtoContract]
    [DebuggerDisplay("{Created} {Reason} Files = {Files.Count}")]
    public class DFilesSnapshot : INFilesSnapshot, IProvideDto<DFilesSnapshot>, IClonableTo<DFilesSnapshot>
    {
        public DFilesSnapshot()
        {
            // Get-only list: protobuf-net fills the one created here.
            Files = new List<DFile>();
        }

        [ProtoMember(1)]
        public DateTime Created { get; set; }

        [ProtoMember(2)]
        public int CreatorId { get; set; }

        [ProtoMember(3)]
        public string Reason { get; set; }

        [ProtoMember(4)]
        public List<DFile> Files { get; }

        [ProtoMember(5)]
        public bool IsDeleted { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyList<INFile> INFilesSnapshot.Files => Files;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DFilesSnapshot IProvideDto<DFilesSnapshot>.Dto => this;

        /// <summary>
        /// Adds the file as created by the given person.
        /// </summary>
        public void AddFile(DFile file, int creatorId)
        {
            file.CreatorId = creatorId;
            Files.Add(file);
        }

        /// <summary>
        /// Adds the file as created by the given person at the given time (the body's creation
        /// time is set to it).
        /// </summary>
        public void AddFile(DFile file, int creatorId, DateTime created)
        {
            if (file.Body != null)
                file.Body.Created = created;
            AddFile(file, creatorId);
        }

        public void AddFiles(IEnumerable<DFile> files, int creatorId)
        {
            foreach (var file in files)
                AddFile(file, creatorId);
        }

        /// <summary>
        /// Puts newFile in the place of the file whose body id is fileToReplace. Throws when there
        /// is no such file.
        /// </summary>
        public void ReplaceFile(Guid fileToReplace, DFile newFile)
        {
            var index = Files.FindIndex(x => x.Body != null && x.Body.Id == fileToReplace);
            if (index < 0)
                throw new InvalidOperationException($"File with id = {fileToReplace} not found in the snapshot");
            Files[index] = newFile;
        }

        /// <summary>
        /// Writes into the given snapshot; its files are replaced by clones of these.
        /// </summary>
        public void AssignTo(DFilesSnapshot snapshot)
        {
            snapshot.Created = Created;
            snapshot.CreatorId = CreatorId;
            snapshot.Reason = Reason;
            snapshot.IsDeleted = IsDeleted;
            snapshot.Files.Clear();
            snapshot.Files.AddRange(Files.Select(x => x.Clone()));
        }

        public DFilesSnapshot Clone()
        {
            var clone = new DFilesSnapshot();
            AssignTo(clone);
            return clone;
        }

        protected bool Equals(DFilesSnapshot other)
        {
            return Created.Equals(other.Created) && CreatorId == other.CreatorId &&
                   string.Equals(Reason, other.Reason) && IsDeleted == other.IsDeleted &&
                   Files.SequenceEqual(other.Files);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DFilesSnapshot)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = Created.GetHashCode();
                hash = (hash * 397) ^ CreatorId;
                hash = (hash * 397) ^ (Reason != null ? Reason.GetHashCode() : 0);
                hash = (hash * 397) ^ IsDeleted.GetHashCode();
                foreach (var file in Files)
                    hash = (hash * 397) ^ file.GetHashCode();
                return hash;
            }
        }
    }
}
