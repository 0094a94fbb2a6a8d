/*
 * Value type for a parent-to-child link. Equality and hashing use both the id and the type.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Immutable child link: the child's id and type.
    /// </summary>
    public class NChild
    {
        public NChild(DChild source)
        {
            ObjectId = source.ObjectId;
            TypeId = source.TypeId;
        }

        public Guid ObjectId { get; }
        public int TypeId { get; }

        /// <summary>
        /// Each call gives a new, separately editable DChild.
        /// </summary>
        public DChild DChild()
        {
            return new DChild { ObjectId = ObjectId, TypeId = TypeId };
        }

        public override bool Equals(object obj)
        {
            var other = obj as NChild;
            return other != null && ObjectId == other.ObjectId && TypeId == other.TypeId;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked keeps the multiplication from throwing in a checked context. Two links
                // with equal id and type always hash the same, in line with Equals.
                return (ObjectId.GetHashCode() * 397) ^ TypeId;
            }
        }
    }
}
