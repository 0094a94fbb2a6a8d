using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.UpdateScripts
{
    /// <summary>
    /// Shared part of the 20170407 step (server and local storage): gives every object its Context,
    /// the ids of its ancestors from the top down (parent.Context followed by the parent id), the
    /// form later steps write (S20170530, S20190715) and S20200204 rebuilds.
    /// </summary>
    public static class S20170407
    {
        /// <summary>
        /// Reads the parent of every object through the paged selector, then walks the tree from
        /// the objects without a known parent down to their children, so each parent's Context is
        /// final before its children take it. Objects that only a parent cycle reaches are left
        /// as they are. An object is written only when its Context changes.
        /// </summary>
        public static async Task UpdateChildrenAsync(Func<Guid, Task<DObject>> selectAsync, Func<DObject, Task> updateAsync,
            IObjectsAllSelectorLimit selector)
        {
            var childToParent = new Dictionary<Guid, Guid>();
            foreach (var obj in selector.Enumerate(CancellationToken.None))
                childToParent[obj.Id] = obj.ParentId;

            var children = childToParent
                .Where(x => x.Value != Guid.Empty && childToParent.ContainsKey(x.Value))
                .ToLookup(x => x.Value, x => x.Key);

            var contexts = new Dictionary<Guid, List<Guid>>();
            var toVisit = new Queue<Guid>();
            foreach (var pair in childToParent)
            {
                if (pair.Value == Guid.Empty || !childToParent.ContainsKey(pair.Value))
                {
                    contexts[pair.Key] = new List<Guid>();
                    toVisit.Enqueue(pair.Key);
                }
            }

            while (toVisit.Count > 0)
            {
                var parentId = toVisit.Dequeue();
                var parentContext = contexts[parentId];
                await UpdateContextAsync(parentId, parentContext, selectAsync, updateAsync);

                foreach (var childId in children[parentId])
                {
                    if (contexts.ContainsKey(childId))
                        continue;
                    contexts[childId] = new List<Guid>(parentContext) { parentId };
                    toVisit.Enqueue(childId);
                }
            }
        }

        /// <summary>
        /// Sets obj.Context from its parent: the parent's Context followed by the parent id. A null
        /// parent (the object is a root) leaves the Context empty.
        /// </summary>
        public static void UpdateObject(DObject parent, DObject obj)
        {
            obj.Context.Clear();
            if (parent == null)
                return;
            obj.Context.AddRange(parent.Context);
            obj.Context.Add(parent.Id);
        }

        private static async Task UpdateContextAsync(Guid id, List<Guid> context, Func<Guid, Task<DObject>> selectAsync,
            Func<DObject, Task> updateAsync)
        {
            var obj = await selectAsync(id);
            if (obj == null || obj.Context.SequenceEqual(context))
                return;
            obj.Context.Clear();
            obj.Context.AddRange(context);
            await updateAsync(obj);
        }
    }
}
