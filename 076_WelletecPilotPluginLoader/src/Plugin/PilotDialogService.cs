/*
 * A MEF-exported IPilotDialogService for plugins. It forwards the sharing settings, position
 * selection and document selection dialogs to the host's dialog service across the AppDomain
 * boundary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SDK = Welletec.Pilot.SDK;
using System.Security.Permissions;

namespace Welletec.Pilot.PluginLoader.Plugin
{
    [Export(typeof(SDK.IPilotDialogService))]
    internal class PilotDialogService : MarshalByRefObject, SDK.IPilotDialogService
    {
        private readonly SDK.IPilotDialogService _pilotDialogService;

        /// <summary>
        /// A null service is rejected here, so the forwarding methods never dereference a null
        /// inner service.
        /// </summary>
        public PilotDialogService(SDK.IPilotDialogService pilotDialogService)
        {
            if(pilotDialogService == null)
                throw new ArgumentNullException("pilotDialogService");
            _pilotDialogService = pilotDialogService;
        }

        public void ShowSharingSettingsDialog(IEnumerable<Guid> objectIds)
        {
            // The id sequence is passed on as given, without being copied into a list.
            _pilotDialogService.ShowSharingSettingsDialog(objectIds);
        }

        /// <summary>
        /// Выбор должности в диалоге
        /// </summary>
        public IEnumerable<SDK.IOrganisationUnit> ShowPositionSelectorDialog()
        {
            // The selection is returned as the inner service produces it, without materialising or
            // wrapping it.
            return _pilotDialogService.ShowPositionSelectorDialog();
        }

        /// <summary>
        /// Выбор объектов в диалоге
        /// </summary>
        public IEnumerable<SDK.IDataObject> ShowDocumentsSelectorDialog()
        {
            // Selected objects are returned exactly as the inner service yields them.
            return _pilotDialogService.ShowDocumentsSelectorDialog();
        }

        /// <summary>
        /// A null lease keeps the exported proxy valid for as long as it is referenced.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
