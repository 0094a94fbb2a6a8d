/*
 * Wraps a private clone of a DFile and reads its members through the INFile interface.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Read-only view of one file version, built from its own copy of the source.
    /// </summary>
    public class NFile : INFile
    {
        private readonly DFile _file;

        public NFile(DFile source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            _file = source.Clone();
        }

        /// <summary>
        /// The cast makes every property read through DFile's INFile members.
        /// </summary>
        private INFile File => _file;

        public Guid Id => File.Id;
        public long Size => File.Size;
        public Md5 Md5 => File.Md5;
        public string Name => File.Name;
        public DateTime Modified => File.Modified;
        public DateTime Created => File.Created;
        public DateTime Accessed => File.Accessed;
        [Obsolete("Use the SignatureRequests property instead")]
        public IReadOnlyList<DataClasses.INSignature> Signatures => File.Signatures;
        public IReadOnlyList<INSignatureRequest> SignatureRequests => File.SignatureRequests;
        public int CreatorId => File.CreatorId;
        public IReadOnlyList<Guid> InjectedFiles => File.InjectedFiles;
        public bool IsDeleted => File.IsDeleted;
        public Guid StateId => File.StateId;

        /// <summary>
        /// Dto hands out the held copy itself and gives the same instance every time. Clone gives a
        /// new copy on each call.
        /// </summary>
        public DFile Dto => _file;

        public DFile Clone()
        {
            return _file.Clone();
        }

        /// <summary>
        /// Two wrappers are equal when their held DFile copies are equal by DFile.Equals.
        /// GetHashCode uses the same copy, so the two stay consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            var other = obj as NFile;
            return other != null && _file.Equals(other._file);
        }

        public override int GetHashCode()
        {
            return _file.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
