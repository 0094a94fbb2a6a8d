/*
 * Provides helpers for child lists, access record lists and hashing. DChild entries are built from
 * an object's Id and TypeId and are looked up or removed by object id. Access records are added
 * without duplicates and removed one at a time.
 */
namespace Welletec.Pilot.DataClasses
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class DataClassesExtensions
    {
        public static void Add(this List<DChild> children, DObject child)
        {
            children.Add(new DChild { ObjectId = child.Id, TypeId = child.TypeId });
        }

        public static void Add(this List<DChild> children, Guid childId, int typeId)
        {
            children.Add(new DChild { ObjectId = childId, TypeId = typeId });
        }

        public static void AddRange(this List<DChild> children, params DObject[] toAdd)
        {
            children.AddRange(toAdd.Select(x => new DChild {TypeId = x.TypeId, ObjectId = x.Id}));
        }

        public static void Remove(this List<DChild> children, Guid objectId)
        {
            // Removes every entry with that id, not only the first.
            children.RemoveAll(x => x.ObjectId == objectId);
        }

        public static bool Contains(this IEnumerable<DChild> children, Guid objectId)
        {
            return children.Any(x => x.ObjectId == objectId);
        }

        public static int CalculateHashCode(this IEnumerable<int> enumerable)
        {
            unchecked
            {
                var result = 0;
                foreach (var value in enumerable)
                {
                    // Order matters, and an empty sequence gives 0. Example: [1, 2] gives 0*397^1
                    // = 1, then 1*397^2 = 399.
                    result = (result * 397) ^ value;
                }
                return result;
            }
        }

        public static IEnumerable<Guid> OfType(this IEnumerable<DChild> children, int typeId)
        {
            // Lazy: the filter runs when the result is enumerated, so it sees later changes to the
            // list.
            return children.Where(x => x.TypeId == typeId).Select(x => x.ObjectId);
        }

        public static void AddDistinct(this List<AccessRecord> access, IReadOnlyList<AccessRecord> toAdd)
        {
            access.AddRange(FastExtensions.FastExcept(toAdd, access));
        }

        public static bool AddDistinct(this ICollection<AccessRecord> access, AccessRecord record)
        {
            // Membership follows AccessRecord's equality; the method returns false and adds
            // nothing when an equal record is already present.
            if (access.Contains(record))
                return false;
            access.Add(record);
            return true;
        }

        public static void RemoveAll(this IList<AccessRecord> access, IEnumerable<AccessRecord> toRemove)
        {
            foreach (var accessRecord in toRemove)
            {
                // IList.Remove drops only the first equal item, so a record held twice loses one
                // copy for each matching entry in toRemove.
                access.Remove(accessRecord);
            }
        }
    }
}
