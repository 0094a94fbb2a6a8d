/*
 * Moves the value stored under the old name key to "$Title" on objects of chosen types. It walks
 * the objects from the guid selector in batches of 10000. When an object of a listed type id has a
 * value under the old key, that value is added under "$Title" and the old key is removed. Every
 * object of a listed type is saved, whether or not it changed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.UpdateScripts
{
    public static class S20230116_FileAndFolderAtrNameCore
    {
        public const string PROJECT_ITEM_OLD_NAME = "Title 4C281306-E329-423A-AF45-7B39EC30273F";

        public static async Task UpdateObjectsAsync(IObjectsAllSelectorLimit selectorLimit, IObjectsGuidsSelector guidsSelector, Func<DObject, Task> updater, List<int> types)
        {
            const int takeNum = 10000;

            var objectsToUpdate = selectorLimit.EnumerateToUpdate(guidsSelector, CancellationToken.None, takeNum);
            foreach (var obj in objectsToUpdate)
            {
                await UpdateAttributesAsync(obj, updater, types);
            }
        }

        private static async Task UpdateAttributesAsync(DObject obj, Func<DObject, Task> updater, List<int> types)
        {
            // A null object, or one whose type id is not in the list, is skipped without saving.
            if (obj == null || !types.Contains(obj.TypeId)) return;

            if(obj.Attributes.TryGetValue(PROJECT_ITEM_OLD_NAME, out var name))
            {
                obj.Attributes.Add("$Title", name); //добавление нового
                obj.Attributes.Remove(PROJECT_ITEM_OLD_NAME); // удаление старого
            }

            await updater(obj);
        }
    }
}
