/*
 * Provides extension predicates over the selected node view models, used to decide whether an
 * operation applies to the whole selection. Most of the "All" checks first require a non-empty
 * array, because Enumerable.All returns true on an empty sequence. Each check then casts to an
 * object node interface and reads its deletion state, read-only state, storage item or attached
 * file names. GetStorageObjects turns the selection into its storage objects.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Client;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.Client.Extensions;

namespace Welletec.Pilot.Client.Controls.Tools
{
    static class SelectedItemsHelper
    {
        public static bool IsOneSelected(this INodeViewModel[] selectedItems)
        {
            // This is null-safe, unlike the other helpers here, which call LINQ directly on the
            // array and throw on null.
            return selectedItems != null && selectedItems.Length == 1;
        }

        public static bool HaveDifferentParents(this IEnumerable<INodeViewModel> selectedItems)
        {
            // Parents are compared with the default equality of Distinct. A selection with one
            // parent gives a count of 1 and returns false, while an empty selection gives 0 and
            // returns true.
            return selectedItems.Select(m => m.Parent).Distinct().Count() != 1;
        }

        public static bool AllObjectsAlive(this INodeViewModel[] selectedItems)
        {
            // Any node that is not an object node makes the result false, and so does an empty
            // array.
            return selectedItems.Any() && selectedItems.All(x => x is IObjectNodeViewModel && !((IObjectNodeViewModel)x).IsDeleted);
        }

        public static bool AllObjectsDeleted(this INodeViewModel[] selectedItems)
        {
            return selectedItems.Any() && selectedItems.All(x => x is IObjectNodeViewModel && ((IObjectNodeViewModel)x).IsDeleted);
        }

        public static bool CanAddRequestToAllObjectsOfXpsOrPdfType(this INodeViewModel[] selectedItems)
        {
            // The empty array is rejected up front because AllObjectsAreActual is true on empty.
            // Beyond being actual and having an XPS or PDF-like current file, every node must be
            // writable, have its source outside the recycle bin, and not be an orphaned reference.
            return selectedItems.Any() &&
                   selectedItems.AllObjectsAreActual() &&
                   selectedItems.AllObjectsOfXpsOrPdfType() &&
                   selectedItems.All(x => x is IObjectNodeViewModel && !((IObjectNodeViewModel)x).IsReadOnly && !((IObjectNodeViewModel)x).StorageItem.Source.IsInRecycleBin() && ((IObjectNodeViewModel)x).StorageItem.SynchronizationState != LocalStorage.SynchronizationState.OrphanedReference);
        }

        /// <summary>
        /// This requires the versionable interface, so a plain object node fails the check.
        /// </summary>
        private static bool AllObjectsAreActual(this INodeViewModel[] selectedItems)
        {
            return selectedItems.All(x => x is IVersionableObjectNodeViewModel && ((IVersionableObjectNodeViewModel)x).IsActualSelected);
        }

        public static bool AllObjectsOfXpsOrPdfType(this INodeViewModel[] selectedItems)
        {
            // This tests CurrentFiles of a versionable node, whereas AllAreDocuments applies the
            // same name rule to Files of any object node.
            return selectedItems.Any() && selectedItems.All(x => x is IVersionableObjectNodeViewModel && ((IVersionableObjectNodeViewModel)x).CurrentFiles.FirstOrDefault(f => f.Name.IsXpsOrPdfAlike()) != null);
        }

        public static bool AllSavable(this INodeViewModel[] selectedItems)
        {
            return selectedItems.AllMatches(FileExtensionHelper.IsSupportedDocumentForSave);
        }

        public static bool AllAreDocuments(this INodeViewModel[] selectedItems)
        {
            return selectedItems.AllMatches(FileExtensionHelper.IsXpsOrPdfAlike);
        }

        /// <summary>
        /// This is the shared core of AllSavable and AllAreDocuments. For example, with two
        /// selected nodes where only one has a file name passing the predicate, the result is
        /// false.
        /// </summary>
        static bool AllMatches(this INodeViewModel[] selectedItems, System.Func<string, bool> predicate)
        {
            return selectedItems.Any() && selectedItems.All(x => x is IObjectNodeViewModel && ((IObjectNodeViewModel)x).Files.FirstOrDefault(f => predicate(f.Name)) != null);
        }

        public static bool AllCanSavableAsImage(this INodeViewModel[] selectedItems)
        {
            return selectedItems.Any() && selectedItems.All(x => x is IObjectNodeViewModel && ((IObjectNodeViewModel)x).Files.FirstOrDefault(f => f.Name.IsSupportedDocument()) != null);
        }

        public static bool AllCanHaveFiles(this INodeViewModel[] selectedItems)
        {
            return selectedItems.Any() && selectedItems.All(x => x is IObjectNodeViewModel && ((IObjectNodeViewModel)x).Type.HasFiles);
        }

        public static bool ContainsSmartFolder(this INodeViewModel[] selectedItems)
        {
            // A single object node whose type id equals 1 is enough to make the result true.
            return selectedItems.Any() && selectedItems.Any(x => x is IObjectNodeViewModel && ((IObjectNodeViewModel) x).Type.Id == 1);
        }

        public static bool ContainsShortcut(this INodeViewModel[] selectedItems)
        {
            // The storage item's type name must match this string exactly, including case.
            return selectedItems.Any() && selectedItems.Any(x => x is IObjectNodeViewModel && ((IObjectNodeViewModel)x).StorageItem.Type.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8");
        }

        public static bool AllTreeObjects(this INodeViewModel[] selectedItems)
        {
            // This checks the concrete ObjectNodeViewModel class, so other implementations of the
            // object node interfaces fail.
            return selectedItems.Any() && selectedItems.All(x => x is ObjectNodeViewModel);
        }

        public static IEnumerable<IObject> GetStorageObjects(this INodeViewModel[] selectedItems)
        {
            // The result is a lazy query over the array, so it is evaluated only when enumerated.
            if (!selectedItems.Any())
                return new IObject[0];
            // The null check drops both non-object nodes and object nodes without a storage item.
            return selectedItems.Select(x => (x as IObjectNodeViewModel)?.StorageItem).Where(x => x != null);
        }
    }
}
