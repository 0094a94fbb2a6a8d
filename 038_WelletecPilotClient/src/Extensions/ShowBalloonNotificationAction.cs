/*
 * A tray balloon, captioned with the product name, tells the user an extension was installed or
 * uninstalled, using the specification's Title in the message. Install shows it only when
 * ShowBalloonNotification is set, while Uninstall shows it unconditionally. Finish does nothing.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Hardcodet.Wpf.TaskbarNotification;
using System.Threading;
using sRes = Welletec.Pilot.Client.Properties.Resources;

namespace Welletec.Pilot.Client.Extensions
{
    // уведомление о только что установленном расширении
    class ShowBalloonNotificationAction : IExtensionInstallAction
    {
        private readonly IPipelineContext _context;
        private readonly ExtensionSpecification _spec;

        public ShowBalloonNotificationAction(IPipelineContext context, ExtensionSpecification spec)
        {
            _context = context;
            _spec = spec;
        }

        public void Install(CancellationToken ct)
        {
            if (!_spec.ShowBalloonNotification) return;
            // The balloon text comes from the ExtensionInstalledFormat resource with Title as its
            // only argument. An empty Title still produces a message.
            _context.DialogService.ShowBaloon(SpecialDirectoryProvider.ProductName, string.Format(sRes.ExtensionInstalledFormat, _spec.Title), BalloonIcon.Info);
        }

        public void Uninstall(CancellationToken ct)
        {
            // Unlike Install, this does not check ShowBalloonNotification.
            _context.DialogService.ShowBaloon(SpecialDirectoryProvider.ProductName, string.Format(sRes.ExtensionUninstalledFormat, _spec.Title), BalloonIcon.Info);
        }

        public void Finish(CancellationToken ct)
        {
        }
    }
}
