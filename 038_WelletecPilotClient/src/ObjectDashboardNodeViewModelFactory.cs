/*
 * Node factory that creates dashboard object nodes in place of the base factory's object nodes. It
 * also builds navigation targets that load an object by id.
 */
using System;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client
{
    internal class ObjectDashboardNodeViewModelFactory : NodeViewModelFactory
    {
        protected override NodeViewModel CreateObjectNodeViewModel(IObject obj, Client.Common.IViewModelContext viewModelContext, INodeViewModelFactory nodeFactory, INodeViewModelBehaviorFactory behaviorFactory, ObjectsViewProperties viewProperties)
        {
            return new ObjectDashboardNodeViewModel(obj, viewModelContext, nodeFactory, behaviorFactory, viewProperties);
        }

        /// <summary>
        /// Uses LoadObject, while the dashboard navigation classes use Object.
        /// </summary>
        public NavigationTarget GetNavigationTarget(Guid objectId)
        {
            return new NavigationTarget(objectId)
            {
                Type = NavTargetType.LoadObject
            };
        }
    }
}
