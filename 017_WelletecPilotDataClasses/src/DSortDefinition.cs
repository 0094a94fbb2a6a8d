/*
 * Names one field to sort search results by, together with its direction and a comparer type, as a
 * protobuf contract.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Класс описания способа сортировки результатов поиска
    /// </summary>
    [ProtoContract]
    public class DSortDefinition
    {
        [ProtoMember(1)]
        public string FieldName { get; set; }

        [ProtoMember(2)]
        public bool Ascending { get; set; }

        [ProtoMember(3)]
        public ComparerType ComparerType { get; set; }

        /// <summary>
        /// ComparerType takes no part in equality or hashing, so two definitions that differ only
        /// in comparer are equal and hash alike. DSearchRequest equality inherits this rule.
        /// </summary>
        protected bool Equals(DSortDefinition other)
        {
            return string.Equals(FieldName, other.FieldName) && Ascending == other.Ascending;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((DSortDefinition) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((FieldName != null ? FieldName.GetHashCode() : 0) * 397) ^ Ascending.GetHashCode();
            }
        }
    }
}
