/*
 * Holds a protobuf-serializable file record with a name, a body and two lazily created lists, one
 * of signature requests and one of injected file ids, plus creator, deletion flag and state. The
 * INFile members read straight through to Body, so Body must be set before they are used. Both
 * lists stay null until first read. HasSignatures and HasInjections report whether that has
 * happened, and Equals and GetHashCode depend on these flags. Clone deep-copies the body and each
 * signature request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    [DebuggerDisplay("{" + nameof(Body) + "." + nameof(DFileBody.Id) + "}")]
    public class DFile : INFile, IProvideDto<DFile>, IClonableTo<DFile>
    {
        /// <summary>
        /// Stays null until SignatureRequests is first read. HasSignatures tests exactly this, so
        /// any read changes equality, even one that adds nothing.
        /// </summary>
        private List<DSignatureRequest> _lazySignatureRequests;
        /// <summary>
        /// Stays null until InjectedFiles is first read, and HasInjections tests exactly this.
        /// </summary>
        private List<Guid> _lazyInjectedFiles;

        public DFile()
        {
            // A new record starts in SystemStates.NONE_STATE_ID. Clone then overwrites this with
            // the source's state.
            StateId = SystemStates.NONE_STATE_ID;
        }

        [ProtoMember(1)]
        public string Name { get; set; }

        [ProtoMember(2)]
        public DFileBody Body { get; set; }

        [ProtoMember(3)]
        public List<DSignatureRequest> SignatureRequests
        {
            get
            {
                // Creates the list on first read, so reading this property sets HasSignatures to
                // true even if no request is ever added.
                return _lazySignatureRequests ?? (_lazySignatureRequests =
                    new List<DSignatureRequest>());
            }
        }

        /// <summary>
        /// Идентификатор создателя
        /// </summary>
        [ProtoMember(4)]
        public int CreatorId { get; set; }

        [ProtoMember(5)]
        public List<Guid> InjectedFiles
        {
            get { return _lazyInjectedFiles ?? (_lazyInjectedFiles = new List<Guid>()); }
        }

        [ProtoMember(6)]
        public bool IsDeleted { get; set; }

        [ProtoMember(7)]
        public Guid StateId { get; set; }

        /// <summary>
        /// These explicit INFile members forward to Body, so they throw NullReferenceException
        /// while Body is null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Guid INFile.Id { get { return Body.Id; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        long INFile.Size { get { return Body.Size; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Md5 INFile.Md5 { get { return Body.Md5; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DateTime INFile.Modified { get { return Body.Modified; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DateTime INFile.Created { get { return Body.Created; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DateTime INFile.Accessed { get { return Body.Accessed; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyList<INSignatureRequest> INFile.SignatureRequests { get { return SignatureRequests; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        int INFile.CreatorId { get { return CreatorId; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyList<Guid> INFile.InjectedFiles { get { return InjectedFiles; } }

        /// <summary>
        /// Returns the same list as SignatureRequests, seen as INSignature through IReadOnlyList
        /// covariance. Reading it also creates the list.
        /// </summary>
        [Obsolete("use the SignatureRequests property instead")]
        public IReadOnlyList<INSignature> Signatures => SignatureRequests;

        /// <summary>
        /// True once the list has been created, not when it has items. A file whose list was read
        /// but is still empty reports true.
        /// </summary>
        public bool HasSignatures
        {
            get { return _lazySignatureRequests != null; }
        }

        public bool HasInjections
        {
            get { return _lazyInjectedFiles != null; }
        }
        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes only Name, Body and the list items, leaving out CreatorId, IsDeleted and
                // StateId. Because Equals checks all of these, equal objects still hash equally.
                int hash = Name != null ? Name.GetHashCode() : 0;
                hash = (hash * 397) ^ (Body != null ? Body.GetHashCode() : 0);
                // Tests the flag instead of reading the property, because reading it would create
                // the list and change HasSignatures as a side effect.
                if (HasSignatures)
                {
                    foreach (DSignatureRequest request in SignatureRequests)
                        hash = (hash * 397) ^ request.GetHashCode();
                }
                if (HasInjections)
                {
                    foreach (var i in InjectedFiles)
                        hash = (hash * 397) ^ i.GetHashCode();
                }

                return hash;
            }
        }

       

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DFile) obj);
        }

        protected bool Equals(DFile other)
        {
            // The static Equals on Body treats two null bodies as equal.
            if (!string.Equals(Name, other.Name)) return false;
            if (!Equals(Body, other.Body)) return false;
            // Example: two new DFile objects are equal until SignatureRequests is read on one of
            // them, after which this line returns false.
            if (HasSignatures != other.HasSignatures || HasInjections != other.HasInjections) return false;
            // The count check is a cheap exit before the element-by-element SequenceEqual, which
            // uses DSignatureRequest.Equals.
            if (HasSignatures && other.HasSignatures && SignatureRequests.Count != other.SignatureRequests.Count) return false;
            if (HasSignatures && other.HasSignatures && !SignatureRequests.SequenceEqual(other.SignatureRequests)) return false;
            if (HasInjections && other.HasInjections && InjectedFiles.Count != other.InjectedFiles.Count) return false;
            if (HasInjections && other.HasInjections && !InjectedFiles.SequenceEqual(other.InjectedFiles)) return false;
            if (CreatorId != other.CreatorId) return false;
            if (IsDeleted != other.IsDeleted) return false;
            if (StateId != other.StateId) return false;
            
            return true;
        }

        #region Implementation of IClonable<DFile>

        public DFile Clone()
        {
            // AssignTo reads SignatureRequests and InjectedFiles on the source as well. Afterwards
            // both source and clone report HasSignatures and HasInjections as true, and they still
            // compare equal.
            var clone = new DFile();
            AssignTo(clone);
            return clone;
        }

        #endregion

        private void AssignTo(DFile other)
        {
            other.Name = Name;
            other.CreatorId = CreatorId;
            other.IsDeleted = IsDeleted;
            other.StateId = StateId;
            // Body is rebuilt field by field, so the clone never shares a body instance with the
            // source. A null body stays null.
            other.Body = Body == null ? null : new DFileBody
            {
                Id = Body.Id,
                Md5 = Body.Md5,
                Size = Body.Size,
                Modified = Body.Modified,
                Created = Body.Created,
                Accessed = Body.Accessed
            };
            // Clearing first makes AssignTo replace whatever the target held instead of appending
            // to it. Each request is cloned, so editing its Signs on one side leaves the other
            // untouched.
            other.SignatureRequests.Clear();
            foreach (var request in SignatureRequests)
            {
                other.SignatureRequests.Add(request.Clone());
            }
            other.InjectedFiles.Clear();
            // Guids are value types, so copying the list entries is enough.
            other.InjectedFiles.AddRange(InjectedFiles);
        }

        /// <summary>
        /// The DTO of a DFile is the object itself, not a copy.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DFile IProvideDto<DFile>.Dto { get { return this; } }
    }
}
