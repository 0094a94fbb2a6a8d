/*
 * List helpers: DChild entries are built from an object or an id and type, then removed or queried
 * by object id; AccessRecord lists gain records only when absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public static class DataClassesExtensions
    {
        /// <summary>
        /// Copies only the object's Id and TypeId into the new entry.
        /// </summary>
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
            children.AddRange(toAdd.Select(x => new DChild { TypeId = x.TypeId, ObjectId = x.Id }));
        }

        /// <summary>
        /// Removes every entry with this id, not just the first.
        /// </summary>
        public static void Remove(this List<DChild> children, Guid objectId)
        {
            children.RemoveAll(x => x.ObjectId == objectId);
        }

        public static bool Contains(this IEnumerable<DChild> children, Guid objectId)
        {
            return children.Any(x => x.ObjectId == objectId);
        }

        /// <summary>
        /// Returns the matching object ids lazily, so the query runs each time the result is
        /// enumerated.
        /// </summary>
        public static IEnumerable<Guid> OfType(this IEnumerable<DChild> children, int typeId)
        {
            return children.Where(x => x.TypeId == typeId).Select(x => x.ObjectId);
        }

        public static void AddDistinct(this List<AccessRecord> access, IEnumerable<AccessRecord> toAdd)
        {
            var recordsToAdd = toAdd.FastExcept(access);
            access.AddRange(recordsToAdd);
        }

        public static void AddDistinct(this List<AccessRecord> access, AccessRecord record)
        {
            // Uses List.Contains, so duplicates are judged by AccessRecord's own Equals.
            if (!access.Contains(record))
                access.Add(record);
        }

        /// <summary>
        /// List.Remove drops only the first equal record per item, and absent items are ignored:
        /// removing [A] from [A, A, B] leaves [A, B].
        /// </summary>
        public static void RemoveAll(this List<AccessRecord> access, IEnumerable<AccessRecord> toRemove)
        {
            foreach (var record in toRemove)
            {
                access.Remove(record);
            }
        }
    }
}
