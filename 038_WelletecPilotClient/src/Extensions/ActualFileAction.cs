/*
 * An extension install step that reads the repository object named by the specification and
 * searches its actual file snapshot for the specification's file id. It writes the matching file
 * back onto the shared specification. Uninstall and Finish do nothing.
 */
using System;
using System.Linq;
using System.Threading;
using Welletec.Pilot.ClientCore.Extensions;
using Welletec.Pilot.Core;
using Welletec.Pilot.PluginLoader.ClientHost;

namespace Welletec.Pilot.Client.Extensions
{
    internal class ActualFileAction : IExtensionInstallAction
    {
        private readonly IPipelineContext _context;
        private readonly ExtensionSpecification _spec;

        public ActualFileAction(IPipelineContext context, ExtensionSpecification spec)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (spec == null)
                throw new ArgumentNullException("spec");

            _context = context;
            _spec = spec;
        }

        public void Install(CancellationToken ct)
        {
            var repository = _context.ContextWrapper.GetRepository();
            var obj = repository.GetObject(_spec.ObjectId);
            // Only the actual snapshot is searched. When no file has this id, the method throws
            // before the specification is changed, so File keeps its earlier value.
            var file = obj.ActualFileSnapshot.Files.FirstOrDefault(f => f.Id == _spec.FileId);
            if (file == null)
                throw new PluginLoadException("File not found");

            _spec.File = file;
        }

        public void Uninstall(CancellationToken ct)
        {
        }

        public void Finish(CancellationToken ct)
        {
        }
    }
}
