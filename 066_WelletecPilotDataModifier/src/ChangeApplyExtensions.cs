using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    /// <summary>
    /// Lookups and copies the change merge in Change uses on lists of files, signature requests
    /// and snapshots.
    /// </summary>
    internal static class ChangeApplyExtensions
    {
        /// <summary>
        /// Equal when both have the same items in the same order; two nulls are equal.
        /// </summary>
        public static bool ListEquals<T>(this IReadOnlyList<T> first, IReadOnlyList<T> second)
        {
            if (ReferenceEquals(first, second))
                return true;
            if (first == null || second == null || first.Count != second.Count)
                return false;

            var comparer = EqualityComparer<T>.Default;
            for (var i = 0; i < first.Count; i++)
            {
                if (!comparer.Equals(first[i], second[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The items of first that are not in second, in their order, each once, computed at once
        /// with one hash set.
        /// </summary>
        public static List<T> FastExcept<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            var seen = new HashSet<T>(second);
            var result = new List<T>();
            foreach (var item in first)
            {
                if (seen.Add(item))
                    result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// The last item by index; an empty list throws like Enumerable.Last.
        /// </summary>
        public static T FastLast<T>(this IReadOnlyList<T> items)
        {
            if (items.Count == 0)
                throw new InvalidOperationException("Sequence contains no elements");
            return items[items.Count - 1];
        }

        public static bool FastContains(this List<DChild> children, Guid objectId)
        {
            return children.Exists(x => x.ObjectId == objectId);
        }

        public static bool HasRelationId(this List<DRelation> relations, Guid relationId)
        {
            return relations.Exists(x => x.Id == relationId);
        }

        /// <summary>
        /// Files are matched by the id of their body.
        /// </summary>
        public static bool HasFileId(this List<DFile> files, Guid fileId)
        {
            return files.Any(f => f.Body.Id == fileId);
        }

        /// <summary>
        /// The first file whose body has the id, or null.
        /// </summary>
        public static DFile FileWithId(this List<DFile> files, Guid fileId)
        {
            return files.FirstOrDefault(f => f.Body.Id == fileId);
        }

        /// <summary>
        /// The first request with the id, or null.
        /// </summary>
        public static DSignatureRequest SignatureRequestWithId(this List<DSignatureRequest> requests, Guid requestId)
        {
            return requests.FirstOrDefault(r => r.Id == requestId);
        }

        /// <summary>
        /// Clones every item into a new list, in order.
        /// </summary>
        public static List<TResult> CloneAll<TSource, TResult>(this IEnumerable<TSource> items) where TSource : IClonableTo<TResult>
        {
            return items.Select(x => x.Clone()).ToList();
        }
    }
}
