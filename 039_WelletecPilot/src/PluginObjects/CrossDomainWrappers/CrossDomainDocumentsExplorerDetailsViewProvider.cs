/*
 * Forwards an IDocumentsExplorerDetailsViewProvider across application domains by reference: the
 * wrapper is itself a MarshalByRefObject and passes GetDetailsView and Types straight to the
 * wrapped provider. The FrameworkElement is returned as is, without the contract adapter that the
 * settings wrapper uses.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Windows;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects.CrossDomainWrappers
{
    internal class CrossDomainDocumentsExplorerDetailsViewProvider : MarshalByRefObject, IDocumentsExplorerDetailsViewProvider
    {
        private readonly IDocumentsExplorerDetailsViewProvider _documentsExplorerDetailsViewProvider;

        public CrossDomainDocumentsExplorerDetailsViewProvider(IDocumentsExplorerDetailsViewProvider viewProvider)
        {
            _documentsExplorerDetailsViewProvider = viewProvider;
        }

        public FrameworkElement GetDetailsView(ObjectsViewContext context)
        {
            return _documentsExplorerDetailsViewProvider.GetDetailsView(context);
        }

        public List<IType> Types => _documentsExplorerDetailsViewProvider.Types;

        /// <summary>
        /// Null here means an infinite lease, so the remote wrapper is not disconnected when a
        /// lease expires.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return (null);
        }
    }
}
