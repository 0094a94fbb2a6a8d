/*
 * Describes one person account as a protobuf contract: login, names, contact and directory fields,
 * flags, account state, and the ids of linked positions, groups and organisation units. The
 * constructor empties most strings and creates every collection, and Clone fills a new instance
 * through AssignTo. AssignFrom copies only profile and settings fields and leaves Id, Login,
 * IsDeleted, LastChange, CreatedUtc, TimeZone and the id collections alone. Equality and hashing
 * cover exactly the fields that AssignTo copies, and the INPerson members return the live
 * collections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    [DebuggerDisplay("Id = {Id} Login = {Login} Positions = {string.Join(\",\", Positions)}")]
    public class DPerson : INPerson, IProvideDto<DPerson>, IClonableTo<DPerson>, IAuthUser
    {
        [ProtoMember(1)]
        public int Id { get; set; }

        [ProtoMember(2)]
        public string Login { get; set; }

        [ProtoMember(8)]
        public string DisplayName { get; set; }

        /// <summary>
        /// Still serialized as field 9, but AssignTo, Equals and GetHashCode all skip it, so a
        /// clone starts with this list empty.
        /// </summary>
        [ProtoMember(9)]
        [Obsolete("Use the Positions property instead")]
        public List<MPosition> OldPositions { get; } 
        
        [ProtoMember(10)]
        public string Comment { get; set; }

        [ProtoMember(11)]
        public string Sid { get; set; }

        [ProtoMember(12)]
        public bool IsDeleted { get; set; }

        [ProtoMember(13)]
        public bool IsAdmin { get; set; }
        
        [ProtoMember(14)]
        public string UidDn { get; set; }
        
        [ProtoMember(15)]
        public string Email { get; set; }

        [ProtoMember(17)]
        public bool IsInactive { get; set; }

        /// <summary>
        /// Get-only like the other collections, so they are changed in place. AssignTo relies on
        /// this by clearing and refilling them.
        /// </summary>
        [ProtoMember(18)]
        public List<int> Positions { get; }

        [ProtoMember(19)]
        public List<int> BossOf { get; }

        /// <summary>
        /// A set, unlike the other id collections, so a duplicate org unit id is stored once.
        /// </summary>
        [ProtoMember(20)]
        public HashSet<int> AllOrgUnits { get; } 
        
        [ProtoMember(21)]
        public List<int> Groups { get; }
        
        [ProtoMember(22)]
        public AccountStates AccountState { get; set; }        
        
        [ProtoMember(23)]
        public string Phone { get; set; }  
        
        [ProtoMember(24)]
        public string AllowedIp { get; set; }

        [ProtoMember(25)]
        public long LastChange { get; set; }

        [ProtoMember(26)]
        public string ServiceInfo { get; set; }

        [ProtoMember(27)]
        public DateTime CreatedUtc { get; set; }

        [ProtoMember(28)]
        public string TimeZone { get; set; }

        [ProtoMember(29)]
        public string IdpId { get; set; }
        
        [ProtoMember(30)]
        public string FullNameOverride { get; set; }

        /// <summary>
        /// Falls back in order: FullNameOverride, then DisplayName, then Login. Null and empty both
        /// count as missing. A null override with DisplayName "X" gives "X"; if both are empty, the
        /// result is Login.
        /// </summary>
        public string FullName
        {
            get
            { 
                if (!string.IsNullOrEmpty(FullNameOverride)) return FullNameOverride;
                if (!string.IsNullOrEmpty(DisplayName)) return DisplayName;
                return Login;
            }
        }

        /// <summary>
        /// ServiceInfo, IdpId and FullNameOverride are not set here and start as null. GetHashCode
        /// and FullName both allow for that.
        /// </summary>
        public DPerson()
        {
            Login = string.Empty;
            DisplayName = string.Empty;
            Comment = string.Empty;
            Sid = string.Empty;
            UidDn = string.Empty;
            Email = string.Empty;
            Phone = string.Empty;
            AllowedIp = string.Empty;
            IsDeleted = false;
            IsAdmin = false;
            IsInactive = false;
            TimeZone = string.Empty;
            AccountState = AccountStates.None;
            Positions = new List<int>();
            BossOf = new List<int>();
            Groups = new List<int>();
            AllOrgUnits = new HashSet<int>();
            OldPositions = new List<MPosition>();
        }

        public DPerson Clone()
        {
            var result = new DPerson();
            AssignTo(result);
            return result;
        }

        /// <summary>
        /// Overwrites every field that Equals compares, so between two DPerson instances
        /// other.Equals(this) holds after the call as far as the copied values go. The collections
        /// are cleared and refilled so other keeps its own instances; OldPositions is not touched.
        /// </summary>
        public void AssignTo(DPerson other)
        {
            other.Id = Id;
            other.DisplayName = DisplayName;
            other.FullNameOverride = FullNameOverride;
            other.Login = Login;
            other.Sid = Sid;
            other.UidDn = UidDn;
            other.IdpId = IdpId;
            other.Email = Email;
            other.Phone = Phone;
            other.AllowedIp = AllowedIp;
            other.IsInactive = IsInactive;
            other.Comment = Comment;
            other.ServiceInfo = ServiceInfo;
            other.IsDeleted = IsDeleted;
            other.IsAdmin = IsAdmin;
            other.LastChange = LastChange;
            other.CreatedUtc = CreatedUtc;
            other.TimeZone = TimeZone;
            other.AccountState = AccountState;
            other.Positions.Clear();
            other.Positions.AddRange(Positions);
            other.Groups.Clear();
            other.Groups.AddRange(Groups);
            other.BossOf.Clear();
            other.BossOf.AddRange(BossOf);
            other.AllOrgUnits.Clear();
            other.AllOrgUnits.UnionWith(AllOrgUnits);
        }

        /// <summary>
        /// Takes profile and settings fields from another person while keeping this one's Id,
        /// Login, IsDeleted, LastChange, CreatedUtc, TimeZone and all id collections. The two can
        /// therefore still differ under Equals afterwards.
        /// </summary>
        public void AssignFrom(DPerson from)
        {
            DisplayName = from.DisplayName;
            FullNameOverride = from.FullNameOverride;
            Sid = from.Sid;
            UidDn = from.UidDn;
            IdpId = from.IdpId;
            Email = from.Email;
            Phone = from.Phone;
            Comment = from.Comment;
            AccountState = from.AccountState;
            AllowedIp = from.AllowedIp;
            ServiceInfo = from.ServiceInfo;
            IsAdmin = from.IsAdmin;
            IsInactive = from.IsInactive;
        }

        /// <summary>
        /// Satisfies IProvideDto by returning this very instance, not a copy.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DPerson IProvideDto<DPerson>.Dto => this;

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact-type test means an instance of a subclass never equals a plain DPerson.
            if (obj.GetType() != GetType()) return false;
            return Equals((DPerson) obj);
        }

        protected bool Equals(DPerson other)
        {
            // Strings compare with ==, so two nulls match and null differs from empty. Collection
            // fields compare element by element, in enumeration order.
            return Id == other.Id && Login == other.Login && DisplayName == other.DisplayName
                   && Comment == other.Comment && ServiceInfo == other.ServiceInfo
                   && Sid == other.Sid && IdpId == other.IdpId && IsDeleted == other.IsDeleted
                   && IsAdmin == other.IsAdmin && UidDn == other.UidDn && Email == other.Email
                   && LastChange == other.LastChange && IsInactive == other.IsInactive
                   && Positions.SequenceEqual(other.Positions) && BossOf.SequenceEqual(other.BossOf)
                   && AllOrgUnits.SequenceEqual(other.AllOrgUnits) && Groups.SequenceEqual(other.Groups) && AccountState == other.AccountState && Phone == other.Phone && AllowedIp == other.AllowedIp
                   && CreatedUtc == other.CreatedUtc && TimeZone == other.TimeZone
                   && FullNameOverride == other.FullNameOverride;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the 397 multiply-and-XOR chain, unchecked so overflow wraps, and a null
                // string contributes 0. Id 3 with a null Login gives 3*397 ^ 0 = 1191 before
                // DisplayName is mixed in.
                var hashCode = Id;
                hashCode = (hashCode * 397) ^ (Login != null ? Login.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DisplayName != null ? DisplayName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Comment != null ? Comment.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ServiceInfo != null ? ServiceInfo.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Sid != null ? Sid.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (IdpId != null ? IdpId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ IsDeleted.GetHashCode();
                hashCode = (hashCode * 397) ^ IsAdmin.GetHashCode();
                hashCode = (hashCode * 397) ^ (UidDn != null ? UidDn.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Email != null ? Email.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ LastChange.GetHashCode();
                hashCode = (hashCode * 397) ^ IsInactive.GetHashCode();
                hashCode = (hashCode * 397) ^ Positions.CalculateHashCode();
                hashCode = (hashCode * 397) ^ BossOf.CalculateHashCode();
                hashCode = (hashCode * 397) ^ AllOrgUnits.CalculateHashCode();
                hashCode = (hashCode * 397) ^ Groups.CalculateHashCode();
                hashCode = (hashCode * 397) ^ (int) AccountState;
                hashCode = (hashCode * 397) ^ (Phone != null ? Phone.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (AllowedIp != null ? AllowedIp.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ CreatedUtc.GetHashCode();
                hashCode = (hashCode * 397) ^ (TimeZone != null ? TimeZone.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (FullNameOverride != null ? FullNameOverride.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// A shared default person with Id 0, the constructor's empty strings, AccountStates.None
        /// and empty collections. Every caller gets this same instance.
        /// </summary>
        public static readonly INPerson Null = new DPerson();

        /// <summary>
        /// These explicit members return the live collections, so edits made through the class are
        /// seen through INPerson.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyList<int> INPerson.Positions => Positions;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyList<int> INPerson.BossOf => BossOf;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IEnumerable<int> INPerson.AllOrgUnits => AllOrgUnits;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyList<int> INPerson.Groups => Groups;
    }
}
