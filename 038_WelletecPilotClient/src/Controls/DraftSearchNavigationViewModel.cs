/*
 * Defines a navigation tree node that passes all its services straight to the NodeViewModel base
 * and overrides only fixed answers: a localized geometry-search title, a constant navigation id,
 * and true for both HasChildren and CanIncludeChildObjects. It keeps no child state; children are
 * built on each read instead.
 */
using System;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Client.Controls
{
    internal class DraftSearchNavigationViewModel : NodeViewModel
    {
        /// <summary>
        /// Constant identifier returned by NavigationId, identical across all instances of this
        /// node.
        /// </summary>
        private readonly Guid _draftSearchNodeNavigationId = new Guid("F465E7DB-85D0-4AAD-B7F4-3E72EDEA08DD");

        public DraftSearchNavigationViewModel(
            INodeViewModelFactory nodeFactory, 
            IProjectionsRepository repository,
            IConnectionListener connectionListener, 
            INodeSortingService sortingService, 
            IDialogService dialogService,
            IObjectSecurity objectSecurity,
            INodeViewModelBehaviorFactory behaviorFactory, 
            ObjectsViewProperties viewProperties)
            : base(nodeFactory, repository, connectionListener, sortingService, dialogService, objectSecurity, behaviorFactory, viewProperties)
        {
        }

        public override string Title
        {
            get { return LocalizationResources.GeometrySearchTitle; }
        }

        public override bool CanIncludeChildObjects
        {
            get { return true; }
        }

        public override INodeViewModelCollection<NodeViewModel> Children
        {
            // A new collection owned by this node is created on every read, so two reads never
            // return the same instance.
            get { return new NodeViewModelCollection<NodeViewModel>(this); }
        }

        /// <summary>
        /// Does nothing, since no child list is held to refresh.
        /// </summary>
        public override void ReloadChildren()
        {
        }

        public override Guid NavigationId
        {
            get { return _draftSearchNodeNavigationId; }
        }

        public override bool HasChildren
        {
            // Reported as true whatever the Children collection contains.
            get { return true; }
        }
    }
}
