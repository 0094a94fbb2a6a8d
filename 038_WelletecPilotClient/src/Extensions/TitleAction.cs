/*
 * An extension install step that copies the extension's display name from an attribute of the
 * repository object into the specification's Title. Uninstall and Finish are empty.
 */
using System;
using System.Threading;
using Welletec.Pilot.ClientCore.Extensions;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PluginLoader.ClientHost;

namespace Welletec.Pilot.Client.Extensions
{
    internal class TitleAction : IExtensionInstallAction
    {
        private readonly IPipelineContext _context;
        private readonly ExtensionSpecification _spec;

        public TitleAction(IPipelineContext context, ExtensionSpecification spec)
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
            DValue title;
            // The attribute is looked up by a fixed key; when it is absent, Title is left
            // untouched rather than cleared.
            if (obj.Attributes.TryGetValue("Extension_name 53522556-0749-46DE-913E-EDA195AD1299", out title))
                _spec.Title = (string)title;
        }

        public void Uninstall(CancellationToken ct)
        {
        }

        public void Finish(CancellationToken ct)
        {
        }
    }
}
