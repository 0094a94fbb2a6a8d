/*
 * Describes one organisation unit as a protobuf contract: its id, title, kind, parent and child
 * ids, the person ids assigned to it, and its status flags. The constructor gives every list an
 * empty instance and sets Person and ParentId to -1. Clone and AssignTo copy field by field into
 * such an instance. Equality compares all serialized fields, with lists compared in order, and the
 * read-only INOrganisationUnit view hands out the same list instances as IReadOnlyList.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    [DebuggerDisplay("Id = {Id} Title = {Title} Person = {Person}")]
    public class DOrganisationUnit : INOrganisationUnit, IProvideDto<DOrganisationUnit>, IClonableTo<DOrganisationUnit>
    {
        public const int ROOT_ID = 0;

        [ProtoMember(1)]
        public int Id { get; set; }

        [ProtoMember(2)]
        public string Title { get; set; }

        [ProtoMember(3)]
        public OrgUnitKind Kind { get; set; }

        /// <summary>
        /// The setter is private and the other lists have none, so callers change these lists in
        /// place rather than replacing them.
        /// </summary>
        [ProtoMember(4)]
        public List<int> Children { get; private set; }

        [ProtoMember(5)]
        public bool IsDeleted { get; set; }

        [ProtoMember(6)]
        public bool IsBoss { get; set; }

        /// <summary>
        /// DefaultValue(-1) here and on ParentId matches what the constructor sets, so a -1 that is
        /// left off the wire still reads back as -1.
        /// </summary>
        [ProtoMember(8)]
        [DefaultValue(-1)]
        public int Person { get; set; }
        
        [ProtoMember(9)]
        public List<int> VicePersons { get; } 
        
        [ProtoMember(10)]
        public bool IsCanceled { get; set; }
        
        [ProtoMember(11)]
        public List<int> GroupPersons { get; } 

        [ProtoMember(12, IsRequired = false)]
        [DefaultValue(-1)]
        public int ParentId { get; set; }

        [ProtoMember(13)]
        public List<int> PermanentVicePersons { get; } 

        [ProtoMember(14)]
        public long LastChange { get; set; }

        /// <summary>
        /// Every list starts empty rather than null. AssignTo and Equals rely on this, because both
        /// call into the lists without null checks.
        /// </summary>
        public DOrganisationUnit()
        {
            Title = string.Empty;
            IsDeleted = false;
            IsCanceled = false;
            Children = new List<int>();
            Person = -1;
            VicePersons = new List<int>();
            PermanentVicePersons = new List<int>();
            GroupPersons = new List<int>();
            ParentId = -1;
        }

        public DOrganisationUnit Clone()
        {
            var result = new DOrganisationUnit();
            AssignTo(result);
            return result;
        }

        /// <summary>
        /// Overwrites every serialized field of other, which must be non-null. The lists are
        /// cleared and refilled, so other keeps its own list instances and shares none with this
        /// unit.
        /// </summary>
        public void AssignTo(DOrganisationUnit other)
        {
            other.Id = Id;
            other.Title = Title;
            other.Kind = Kind;
            other.IsDeleted = IsDeleted;
            other.IsBoss = IsBoss;
            other.LastChange = LastChange;
            other.Person = Person;
            other.IsCanceled = IsCanceled;
            other.Children.Clear();
            other.Children.AddRange(Children);
            other.VicePersons.Clear();
            other.VicePersons.AddRange(VicePersons);
            other.PermanentVicePersons.Clear();
            other.PermanentVicePersons.AddRange(PermanentVicePersons);
            other.GroupPersons.Clear();
            other.GroupPersons.AddRange(GroupPersons);
            other.ParentId = ParentId;
        }

        DOrganisationUnit IProvideDto<DOrganisationUnit>.Dto => this;

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DOrganisationUnit) obj);
        }

        protected bool Equals(DOrganisationUnit other)
        {
            // SequenceEqual is order-sensitive, so Children [1,2] and [2,1] make two units
            // unequal.
            return Id == other.Id && Title == other.Title && Kind == other.Kind
                   && Children.SequenceEqual(other.Children) && IsDeleted == other.IsDeleted
                   && IsBoss == other.IsBoss && LastChange == other.LastChange && Person.Equals(other.Person)
                   && VicePersons.SequenceEqual(other.VicePersons) && IsCanceled == other.IsCanceled
                   && GroupPersons.SequenceEqual(other.GroupPersons) && ParentId == other.ParentId 
                   && PermanentVicePersons.SequenceEqual(other.PermanentVicePersons);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses a 397 multiply-and-XOR chain. Id 2 with a null Title gives 2*397 ^ 0 = 794,
                // then Kind 1 gives 794*397 ^ 1 = 315219. The list fields enter through
                // CalculateHashCode.
                var hashCode = Id;
                hashCode = (hashCode*397) ^ (Title != null ? Title.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (int) Kind;
                hashCode = (hashCode*397) ^ Children.CalculateHashCode();
                hashCode = (hashCode*397) ^ IsDeleted.GetHashCode();
                hashCode = (hashCode*397) ^ IsBoss.GetHashCode();
                hashCode = (hashCode*397) ^ LastChange.GetHashCode();
                hashCode = (hashCode*397) ^ Person;
                hashCode = (hashCode*397) ^ VicePersons.CalculateHashCode();
                hashCode = (hashCode*397) ^ IsCanceled.GetHashCode();
                hashCode = (hashCode*397) ^ GroupPersons.CalculateHashCode();
                hashCode = (hashCode*397) ^ ParentId;
                hashCode = (hashCode*397) ^ PermanentVicePersons.CalculateHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// One shared default instance with Id 0, an empty Title, Person and ParentId at -1, and
        /// empty lists, typed as INOrganisationUnit. Every caller gets this same object.
        /// </summary>
        public static readonly INOrganisationUnit Null = new DOrganisationUnit();

        /// <summary>
        /// These explicit members return the live lists rather than copies, so changes made through
        /// the class show through the interface.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyList<int> INOrganisationUnit.VicePersons => VicePersons;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyList<int> INOrganisationUnit.PermanentVicePersons => PermanentVicePersons;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyList<int> INOrganisationUnit.GroupPersons => GroupPersons;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        IReadOnlyList<int> INOrganisationUnit.Children => Children;
    }
}
