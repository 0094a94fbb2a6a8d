/*
 * Rebuilds each object's Context as the ids of its ancestors by walking the object tree down from
 * every root object. UpdateAsync pages through all objects to collect the roots.
 * UpdateRecursiveAsync then sets each parent's Context before its children copy it, and saves each
 * object through update before it descends.
 */
namespace Welletec.Pilot.Core.UpdateScripts
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Welletec.Pilot.DataClasses;

    #endregion

    public static class S20170518
    {
        public static async Task UpdateAsync(
            Func<Guid, Task<DObject>> select,
            Func<DObject, Task> update,
            IObjectsAllSelectorLimit selectorLimit)
        {
            const int MAX_SELECT_COUNT = 10000;
            var rootlessObjects = new List<DObject>();
            var offset = 0;
            // Pages of up to 10000 objects are read at offsets 0, 10000, 20000 and so on until a
            // page comes back empty; only objects whose ParentId is Guid.Empty are kept as roots.
            var selectedObjects = (await selectorLimit.SelectAsync(MAX_SELECT_COUNT, offset)).ToArray();
            while (selectedObjects.Any())
            {
                rootlessObjects.AddRange(selectedObjects.Where(x => x.ParentId == Guid.Empty));
                offset += MAX_SELECT_COUNT;
                selectedObjects = (await selectorLimit.SelectAsync(MAX_SELECT_COUNT, offset)).ToArray();
            }

            foreach (var obj in rootlessObjects)
            {
                await UpdateRecursiveAsync(null, obj, select, update);
            }
        }

        private static async Task UpdateRecursiveAsync(DObject parent, DObject obj, Func<Guid, Task<DObject>> select, Func<DObject, Task> update)
        {
            UpdateObject(parent, obj);
            await update(obj);
            foreach (var child in obj.Children)
            {
                var childObject = await select(child.ObjectId);
                // When select returns null for a child id, that child and its whole subtree are
                // skipped.
                if (childObject == null) continue;
                await UpdateRecursiveAsync(obj, childObject, select, update);
            }
        }

        /// <summary>
        /// Context becomes the parent's Context followed by the parent's id: for root R, child C
        /// and grandchild G, R gets [], C gets [R] and G gets [R, C].
        /// </summary>
        private static void UpdateObject(DObject parent, DObject obj)
        {
            obj.Context.Clear();
            if (parent != null)
            {
                obj.Context.AddRange(parent.Context);
                obj.Context.Add(parent.Id);
            }
        }
    }
}
