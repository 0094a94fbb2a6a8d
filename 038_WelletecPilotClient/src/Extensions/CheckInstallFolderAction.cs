/*
 * Install step that checks whether the extension's folder under the plugins folder already holds
 * the marker file that MarkAsCheckedAction creates. If the marker is there, the step records that
 * folder on the specification. If not, it asks for a balloon notification. Uninstall and Finish do
 * nothing.
 */
using System;
using System.IO;
using System.Threading;

namespace Welletec.Pilot.Client.Extensions
{
    class CheckInstallFolderAction : IExtensionInstallAction
    {
        private readonly IPipelineContext _context;
        private readonly ExtensionSpecification _spec;

        public CheckInstallFolderAction(IPipelineContext context, ExtensionSpecification spec)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            if (spec == null)
            {
                throw new ArgumentNullException(nameof(spec));
            }
            _context = context;
            _spec = spec;
        }

        public void Install(CancellationToken ct)
        {
            // A cancelled token skips the check, leaving the specification untouched.
            if (ct.IsCancellationRequested)
            {
                return;
            }
            // The folder is the plugins folder plus the extension's FileId as text.
            // GetCheckedFilePath then appends the marker file name to it.
            var installFolder = Path.Combine(InstallerConfiguration.GetPluginsFolder(_context.ContextWrapper), _spec.FileId.ToString());
            if (File.Exists(MarkAsCheckedAction.GetCheckedFilePath(installFolder)))
            {
                _spec.InstalledFolder = installFolder;
                return;
            }
            // Reached only when the marker is missing, and InstalledFolder keeps whatever value it
            // had.
            _spec.ShowBalloonNotification = true;
        }

        public void Uninstall(CancellationToken ct)
        {
        }

        public void Finish(CancellationToken ct)
        {
        }
    }
}
