/*
 * An install step that fills the given ExtensionSpecification with the extension's file record and
 * title, read from the repository object named by ObjectId. The work runs through the dialog
 * service's UI thread dispatcher. Any exception is captured there and rethrown on the calling
 * thread as a PluginLoadException. Uninstall and Finish do nothing, and the cancellation token is
 * not consulted.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.PluginLoader.ClientHost;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Welletec.Pilot.Client.Extensions
{
    class GetInfoAction : IExtensionInstallAction
    {
        private readonly IPipelineContext _context;
        private readonly ExtensionSpecification _spec;

        public GetInfoAction(IPipelineContext context, ExtensionSpecification spec)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (spec == null) throw new ArgumentNullException("spec");
            _context = context;
            _spec = spec;
        }

        public void Install(CancellationToken ct)
        {
            Exception exception = null;
            // The exception is stored in a captured local inside the delegate and checked once
            // Invoke returns, so errors surface from Install(ct) rather than inside the
            // dispatcher.
            _context.DialogService.UiThreadDispatcher.Invoke(() =>
            {
                try
                {
                    Install();
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            });

            if (exception != null) throw new PluginLoadException(exception);
        }

        private void Install()
        {
            var obj = _context.ContextWrapper.GetRepository().GetObject(_spec.ObjectId);
            // The file is looked up by FileId in the object's actual file snapshot only. A missing
            // file raises FileNotFoundException, which the outer Install wraps.
            var file = obj.ActualFileSnapshot.Files.FirstOrDefault(f => f.Id == _spec.FileId);
            if (file == null) throw new FileNotFoundException(string.Format("File {0} not found", _spec.FileId));
            _spec.File = file;

            var attributes = obj.Attributes;
            // Title is set only when this attribute exists. Otherwise the specification keeps
            // whatever Title it already had.
            if (attributes.TryGetValue("Extension_name 53522556-0749-46DE-913E-EDA195AD1299", out var dValue))
            {
                _spec.Title = (string)dValue;
            }
        }

        public void Uninstall(CancellationToken ct)
        {
        }

        public void Finish(CancellationToken ct)
        {
        }
    }
}
