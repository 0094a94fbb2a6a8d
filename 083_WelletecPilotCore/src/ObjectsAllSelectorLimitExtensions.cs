using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public static class ObjectsAllSelectorLimitExtensions
    {
        private const int BATCH_SIZE = 10000;

        /// <summary>
        /// Reads all objects in pages of 10000 by offset until a page comes back empty. Offset
        /// paging assumes the rows are not added, removed or reordered meanwhile; use
        /// EnumerateToUpdate when the objects are saved while enumerating.
        /// </summary>
        public static IEnumerable<DObject> Enumerate(this IObjectsAllSelectorLimit selector, CancellationToken ct)
        {
            var offset = 0;
            while (true)
            {
                ct.ThrowIfCancellationRequested();
                var selectedObjects = selector.SelectAsync(BATCH_SIZE, offset, ct).GetAwaiter().GetResult();
                if (selectedObjects == null || selectedObjects.Count == 0)
                    yield break;

                foreach (var obj in selectedObjects)
                    yield return obj;

                offset += BATCH_SIZE;
            }
        }

        /// <summary>
        /// Takes the ids of all objects first and then loads the objects by id, updBatchSize at a
        /// time. Objects saved during the enumeration therefore do not shift the pages, and each
        /// object is returned once. The guids selector stays owned by the caller.
        /// </summary>
        public static IEnumerable<DObject> EnumerateToUpdate(this IObjectsAllSelectorLimit selector,
            IObjectsGuidsSelector guidsSelector, CancellationToken cancel = default, int updBatchSize = BATCH_SIZE)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));
            if (guidsSelector == null)
                throw new ArgumentNullException(nameof(guidsSelector));
            if (updBatchSize <= 0)
                throw new ArgumentOutOfRangeException(nameof(updBatchSize));

            return EnumerateToUpdateCore(selector, guidsSelector, cancel, updBatchSize);
        }

        private static IEnumerable<DObject> EnumerateToUpdateCore(IObjectsAllSelectorLimit selector,
            IObjectsGuidsSelector guidsSelector, CancellationToken cancel, int updBatchSize)
        {
            var ids = guidsSelector.SelectAsync().GetAwaiter().GetResult() ?? new Guid[0];
            for (var start = 0; start < ids.Count; start += updBatchSize)
            {
                cancel.ThrowIfCancellationRequested();
                var batch = ids.Skip(start).Take(updBatchSize).ToList();
                var objects = selector.SelectAsync(batch).GetAwaiter().GetResult();
                if (objects == null)
                    continue;

                foreach (var obj in objects)
                    yield return obj;
            }
        }
    }
}
