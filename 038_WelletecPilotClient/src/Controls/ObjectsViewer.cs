/*
 * Factories that choose the view model for each repository object. The shared Create method checks
 * the object's type: type id 1 gives a smart folder with the context's sorting service, a fixed
 * type name gives a shortcut node, and everything else goes to a subclass hook. One subclass
 * builds plain object nodes. The setup variant builds reference-book nodes, remembers each one it
 * makes, and expands those whose ids were listed as open. Its Nodes property reports which of
 * those nodes are expanded now.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls.SearchBox;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Client.Controls
{
    internal abstract class NodeViewModelFactoryBase : INodeViewModelFactory
    {
        protected abstract NodeViewModel CreateObjectNodeViewModel(
            IObject obj,
            IViewModelContext viewModelContext,
            INodeViewModelFactory nodeFactory,
            INodeViewModelBehaviorFactory behaviorFactory,
            ObjectsViewProperties viewProperties);

        public NodeViewModel Create(
            IObject obj,
            IViewModelContext viewModelContext,
            INodeViewModelFactory nodeFactory,
            INodeViewModelBehaviorFactory behaviorFactory,
            ObjectsViewProperties viewProperties)
        {
            // The id check comes before the name check, so an object matching both becomes a smart
            // folder. A null obj throws NullReferenceException.
            if (obj.Type.Id == 1)
            {
                var sortingService = viewModelContext.Context.SortingService;
                return new SmartFolderViewModel(
                    obj, viewModelContext, nodeFactory, behaviorFactory, viewProperties, sortingService, null);
            }
            if (obj.Type.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8")
            {
                return CreateShortcutNodeViewModel(obj, viewModelContext, nodeFactory, behaviorFactory, viewProperties);
            }
            return CreateObjectNodeViewModel(obj, viewModelContext, nodeFactory, behaviorFactory, viewProperties);
        }

        /// <summary>
        /// Virtual, so a subclass can replace how shortcut nodes are built.
        /// </summary>
        protected virtual ShortcutNodeViewModel CreateShortcutNodeViewModel(IObject storageShortcutItem, IViewModelContext viewModelContext,
            INodeViewModelFactory nodeFactory, INodeViewModelBehaviorFactory behaviorFactory, ObjectsViewProperties viewProperties)
        {
            return new ShortcutNodeViewModel(storageShortcutItem, viewModelContext, nodeFactory, behaviorFactory, viewProperties);
        }
    }

    internal class NodeViewModelFactory : NodeViewModelFactoryBase
    {
        protected override NodeViewModel CreateObjectNodeViewModel(
            IObject obj,
            IViewModelContext viewModelContext,
            INodeViewModelFactory nodeFactory,
            INodeViewModelBehaviorFactory behaviorFactory,
            ObjectsViewProperties viewProperties)
        {
            return new ObjectNodeViewModel(obj, viewModelContext, nodeFactory, behaviorFactory, viewProperties, null);
        }
    }

    /// <summary>
    /// Only nodes made by CreateObjectNodeViewModel are recorded or expanded here. Smart folders
    /// and shortcuts are not.
    /// </summary>
    internal class NodeViewModelFactorySetup : NodeViewModelFactoryBase
    {
        private readonly IList<ObjectNodeViewModel> _createdNodes = new List<ObjectNodeViewModel>();
        /// <summary>
        /// Ids of objects whose nodes start expanded. Duplicates in the constructor list collapse
        /// into one entry.
        /// </summary>
        private readonly HashSet<Guid> _needToOpen;
        /// <summary>
        /// Handed unchecked to every created node and may be null.
        /// </summary>
        protected readonly IList<string> _typesToShow;

        public NodeViewModelFactorySetup(List<Guid> openedNodes, IList<string> typesToShow)
        {
            if (openedNodes == null)
            {
                throw new ArgumentNullException(nameof(openedNodes));
            }
            _needToOpen = new HashSet<Guid>(openedNodes);
            _typesToShow = typesToShow;
        }

        public List<Guid> Nodes
        {
            get
            {
                // A HashSet drops repeated ids when the same object was created more than once.
                // The order of the returned list is not defined.
                var result = new HashSet<Guid>();
                foreach (var node in _createdNodes)
                {
                    if (node.ShowChildren)
                    {
                        result.Add(node.StorageItem.Id);
                    }
                }
                return result.ToList();
            }
        }

        protected override NodeViewModel CreateObjectNodeViewModel(
            IObject obj,
            IViewModelContext viewModelContext,
            INodeViewModelFactory nodeFactory,
            INodeViewModelBehaviorFactory behaviorFactory,
            ObjectsViewProperties viewProperties)
        {
            var node = new ReferenceBookObjectNodeViewModel(
                obj, viewModelContext, nodeFactory, behaviorFactory, viewProperties, _typesToShow);
            // Every created node is kept in this list, so the factory holds a reference to each
            // one for its whole lifetime.
            _createdNodes.Add(node);
            if (_needToOpen.Contains(obj.Id))
            {
                // Setting ShowChildren runs OnShowChildrenChanged and so ReloadChildren before the
                // node is returned.
                node.ShowChildren = true;
            }
            return node;
        }
    }
}
