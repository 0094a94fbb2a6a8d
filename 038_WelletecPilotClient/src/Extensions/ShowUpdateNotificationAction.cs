/*
 * On Install, an update dialog tells the user the extension needs a client restart and offers the
 * context's restart command. Uninstall and Finish show nothing.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.UpdateManager;
using Welletec.Pilot.UpdateManager.UpdateDialog;
using System.Threading;
using pRes = Welletec.Pilot.UpdateManager.Properties.Resources;
using sRes = Welletec.Pilot.Client.Properties.Resources;

namespace Welletec.Pilot.Client.Extensions
{
    class ShowUpdateNotificationAction : IExtensionInstallAction
    {
        private readonly IPipelineContext _context;
        private readonly ExtensionSpecification _spec;

        public ShowUpdateNotificationAction(IPipelineContext context, ExtensionSpecification spec)
        {
            _context = context;
            _spec = spec;
        }

        public void Install(CancellationToken ct)
        {
            var message = string.Format(pRes.PilotClientUpdateRestartRequiered, _spec.Title);
            var title = sRes.ExtensionUpdate;
            // The view model receives the context's RestartClientCommand, so the dialog's action
            // restarts the client through whatever command the pipeline supplies.
            var viewModel = new UpdateDialogViewModel(message, title, _context.RestartClientCommand);
            _context.DialogService.ShowUpdateDialog(viewModel);
        }

        public void Finish(CancellationToken ct)
        {
        }

        public void Uninstall(CancellationToken ct)
        {
        }
    }
}
