/*
 * Install step that creates an empty marker file named checked inside the extension's installed
 * folder, which CheckInstallFolderAction looks for on later runs. Uninstall and Finish do nothing.
 */
using System;
using System.Threading;
using Pri.LongPath;

namespace Welletec.Pilot.Client.Extensions
{
    class MarkAsCheckedAction : IExtensionInstallAction
    {
        private readonly IPipelineContext _context;
        private readonly ExtensionSpecification _spec;

        public MarkAsCheckedAction(IPipelineContext context, ExtensionSpecification spec)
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
            // Uses Pri.LongPath types for the path. InstalledFolder must already be set by an
            // earlier step, and the token is not consulted.
            var file = new FileInfo(GetCheckedFilePath(_spec.InstalledFolder));
            if (!file.Exists)
            {
                // Create returns an open stream, and closing it at once leaves an empty file; an
                // existing marker is left as it is.
                file.Create().Close();
            }
        }

        internal static string GetCheckedFilePath(string extensionFolder)
        {
            return Path.Combine(extensionFolder, "checked");
        }

        public void Uninstall(CancellationToken ct)
        {
        }

        public void Finish(CancellationToken ct)
        {
        }
    }
}
