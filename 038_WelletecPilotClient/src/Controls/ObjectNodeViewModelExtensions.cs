using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Controls.NavigationTreeView;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Tools.ObjectFilters;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls;
using static Welletec.Pilot.Core.AccessCalculator;
using static Welletec.Pilot.Core.ImmutableExtensions;

namespace Welletec.Pilot.Client.Controls
{
    public static class ObjectNodeViewModelExtensions
    {
        /// <summary>
        /// AccessLevel is read as a bit set: visibility needs its flag bit set, editability needs
        /// any bit of the editable mask.
        /// </summary>
        private const int VisibleAccessFlag = 4;
        private const int EditableAccessMask = 66;
        private const int UndefinedTypeId = -1;
        private const string DeleteSourceAttributeKey = "Delete_source_EFED1D30-E3E2-49E1-BDF3-13C544DADE9F";

        public static bool CalcIsVisible(this IObjectNodeViewModel node)
        {
            return ((int)node.AccessLevel & VisibleAccessFlag) == VisibleAccessFlag && !node.StorageItem.Source.IsForbidden();
        }

        public static SynchronizationState GetSynchronizationState(this IObjectNodeViewModel node)
        {
            return node.StorageItem.SynchronizationState;
        }

        public static bool GetIsSecret(this IObjectNodeViewModel node)
        {
            return node.StorageItem.SecretInfo.IsSecret;
        }
        
        public static bool GetIsDeleted(this IObjectNodeViewModel node)
        {
            return node.StorageItem.Source.IsInRecycleBin();
        }
        
        /// <summary>
        /// A node is read-only when it has none of the editable bits or its object is in the
        /// recycle bin.
        /// </summary>
        public static bool GetIsReadOnly(this IObjectNodeViewModel node)
        {
            return ((int)node.AccessLevel & EditableAccessMask) == 0 || node.StorageItem.Source.IsInRecycleBin();
        }
        
        /// <summary>
        /// Returns null unless the object is in the recycle bin; the person id is taken from the
        /// state info of the source.
        /// </summary>
        public static string GetDeleteUserName(this IObjectNodeViewModel node, IProjectionsRepository repository)
        {
            if (node.StorageItem?.Source == null || node.StorageItem.Source.StateInfo.State != ObjectState.InRecycleBin)
            {
                return null;
            }
            
            return repository.GetPerson(node.StorageItem.Source.StateInfo.PersonId).DisplayName;
        }

        public static DateTime? GetDeleteDate(this IObjectNodeViewModel node)
        {
            if (node.StorageItem?.Source == null || node.StorageItem.Source.StateInfo.State != ObjectState.InRecycleBin)
            {
                return null;
            }
            
            return node.StorageItem.StateInfo.Date.ToLocalTime();
        }
        
        /// <summary>
        /// Anything other than a parseable guid in the attribute yields the Unknown provider
        /// instead of failing.
        /// </summary>
        public static IObjectTitleProvider GetDeleteSource(this IObjectNodeViewModel node, IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
        {
            var value = (string) node.GetAttributeValue(DeleteSourceAttributeKey);
            if (string.IsNullOrEmpty(value))
            {
                return ObjectTitleProvider.Unknown;
            }

            Guid id;
            return Guid.TryParse(value, out id) ? new ObjectTitleProvider(id, repository, dispatcher) : ObjectTitleProvider.Unknown;
        }

        /// <summary>
        /// Returns null when the node, its source or the attribute is absent.
        /// </summary>
        private static object GetAttributeValue(this IObjectNodeViewModel node, string attributeKey)
        {
            DValue value = null;
            if (node.StorageItem?.Source?.Attributes.TryGetValue(attributeKey, out value) ?? false)
            {
                return value.Value;
            }

            return null;
        }

        /// <summary>
        /// Syncs existing child nodes with the storage item's type-filtered children: removes nodes
        /// for vanished ids, moves nodes that fail the object filter into filteredChildren, and
        /// loads only ids not yet present.
        /// </summary>
        public static void ReloadChildren(this ObjectNodeViewModel node
            , IObject storagItem
            , ITypeFilter typeFilter
            , IObjectFilter objectFilter
            , SortedTreeNodesCollection<NodeViewModel> children
            , IList<IObject> filteredChildren
            , NodeViewModelChildrenLoader loader)
        {
            var existedNodes = children.OfType<IObjectNodeViewModel>().ToList();
            var filteredStorageItem = storagItem.Children.Filter(typeFilter);
            var existedItemsIds = existedNodes.Select(d => d.StorageItem.Id).ToList();
            var deleted = existedItemsIds.Except(filteredStorageItem).ToList();
            
            var newItems = filteredStorageItem.Except(existedItemsIds).ToList();
            foreach (var del in existedNodes.Where(d => deleted.Contains(d.StorageItem.Id)))
            {
                children.Remove((NodeViewModel)del);
            }

            if (objectFilter != null)
            {
                // The list is copied before iterating because the loop removes from children;
                // removed nodes are unsubscribed so they stop receiving updates.
                foreach (var model in children.OfType<IObjectNodeViewModel>().ToList().Where(model => !objectFilter.ObjectMatches(model.StorageItem)).ToList())
                {
                    children.Remove((NodeViewModel)model);
                    filteredChildren.Add(model.StorageItem);
                    
                    (model as ObjectNodeViewModel)?.Unsubscribe();
                }
                
                foreach (var model in children.OfType<ObjectNodeViewModel>())
                {
                    model.ObjectVersionsViewModel.FilterSnapshots();
                }
            }
            
            // Loading is flagged only when new ids exist; the loader is expected to add those
            // nodes.
            if (newItems.Count > 0)
            {
                node.IsLoading = true;
                loader.LoadChildren(newItems);
            }
        }

        /// <summary>
        /// A child is accepted if it is forbidden, a project file or folder, or a non-service type
        /// with a defined id, and only if no existing child has the same id.
        /// </summary>
        public static bool IsChildCanBeAdded(this IObject @object, SortedTreeNodesCollection<NodeViewModel> children)
        {
            return (@object.Source.IsForbidden() || @object.Type.IsProjectFileOrFolder() || (!@object.Type.IsService && @object.Type.Id != UndefinedTypeId)) &&
                   children.OfType<IObjectNodeViewModel>().All(x => x.StorageItem.Id != @object.Id);
        }

        public static bool IsRootNode(this INodeViewModel node)
        {
            if (node is FavoritesRootNodeViewModel)
            {
                return true;
            }
            
            var objVm = node as IObjectNodeViewModel;
            return objVm?.StorageItem != null
                   && (objVm.StorageItem.Id == DObject.RootId
                       || objVm.StorageItem.Id == DObject.ExtensionRootId
                       || objVm.StorageItem.Id == DObject.ReportRootId
                       || objVm.StorageItem.Id == DObject.TaskTemplateRootId
                       || objVm.StorageItem.Id == DObject.DocumentTemplateRootId);
        }

        /// <summary>
        /// True when the node itself is a root or is reached from a root through a chain of object
        /// nodes via VisualParent.
        /// </summary>
        public static bool IsSupportsNavigateByString(this INodeViewModel node)
        {
            if (node == null)
            {
                return false;
            }

            if (node.IsRoot)
            {
                return true;
            }

            var objVm = node as ObjectNodeViewModel;
            return objVm != null && IsSupportsNavigateByString(objVm.VisualParent);
        }
        
        /// <summary>
        /// Возвращат реальный NodeViewModel объекта.
        /// В случае, если пришел Shortcut, возвращается node, на который указывает ссылка 
        /// </summary>
        public static IObjectNodeViewModel GetRealNode(this IObjectNodeViewModel node)
        {
            IObjectNodeViewModel resNode = node;
            var scNode = node as ShortcutNodeViewModel;
            if (scNode != null)
            {
                resNode = scNode.RealNodeViewModel;
            }
            return resNode;
        }
    }
}
