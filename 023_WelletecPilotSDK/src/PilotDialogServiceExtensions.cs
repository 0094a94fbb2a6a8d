/*
 * Gives two dialog calls an optional options argument that defaults to null. Each method forwards
 * the call, with its arguments unchanged, to a call of the same name on the dialog service.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public static class PilotDialogServiceExtensions
    {
        public static IEnumerable<IOrganisationUnit> ShowOrganisationUnitSelectorDialog(this IPilotDialogService dialogService, IPilotDialogOptions options = null)
        {
            return dialogService.ShowOrganisationUnitSelectorDialog(options);
        }

        public static void ShowEditWorkflowDialog(this IPilotDialogService dialogService, Guid workflowId, IPilotDialogOptions options = null)
        {
            dialogService.ShowEditWorkflowDialog(workflowId, options);
        }
    }
}
