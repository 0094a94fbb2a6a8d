/*
 * Registers an extension's installed folder in the extension container and then announces each
 * service type the extension provides to the extension notifier, followed by a Loaded
 * notification. Finish, and Uninstall which just calls it, remove the extension and re-announce
 * every one of its service types with a null instance. Because service types are only known at run
 * time, the generic Resolve and Notify methods are closed over each type through reflection.
 * Install requires InstalledFolder to be filled in before it runs.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.VisualElements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Welletec.Pilot.Client.Extensions
{
    // загрузить расширение напрямую
    class LoadToContainerAction : IExtensionInstallAction
    {
        private readonly IPipelineContext _context;
        private readonly ExtensionSpecification _spec;

        public LoadToContainerAction(IPipelineContext context, ExtensionSpecification spec)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (spec == null) throw new ArgumentNullException("spec");
            _context = context;
            _spec = spec;
        }

        public void Install(CancellationToken ct)
        {
            if (string.IsNullOrEmpty(_spec.InstalledFolder)) throw new PluginLoadException("InstallFolder is not specified");

            _context.ExtensionContainer.AddExtension(_spec.ObjectId, _spec.InstalledFolder);
            NotifyOfNewServices();
        }

        public void Uninstall(CancellationToken ct)
        {
            Finish(ct);
        }

        public void Finish(CancellationToken ct)
        {
            // Service types are read before RemoveExtension, while the extension is still
            // registered, and each is paired with null (default(object)) for the notification.
            var revokedServices = _context.ExtensionContainer.GetAvailableServices(_spec.ObjectId).ToDictionary(serviceType => serviceType, serviceType => default(object));
            _context.ExtensionContainer.RemoveExtension(_spec.ObjectId);
            NotifyOfServices(revokedServices);
        }

        private void NotifyOfNewServices()
        {
            // For each available service type, Resolve is closed over that type with
            // MakeGenericMethod and invoked on the container to obtain the live instance.
            var newServices = _context.ExtensionContainer.GetAvailableServices(_spec.ObjectId).
                ToDictionary(serviceType => serviceType, serviceType => MethodExtensions.GetMethod(typeof(IExtensionProvider), () => _context.ExtensionContainer.Resolve<object>())
                    .MakeGenericMethod(serviceType)
                    .Invoke(_context.ExtensionContainer, new object[0]));
            // Service notifications go out before Loaded.
            NotifyOfServices(newServices);
            NotifyOfNewLoaded(_spec.ObjectId, _spec.InstalledFolder);
        }

        private void NotifyOfServices(Dictionary<Type, object> services)
        {
            // Without a notifier, no service notifications are sent, and NotifyOfNewLoaded skips
            // Loaded through the null-conditional call.
            if (_context.ExtensionNotifier == null) return;
            foreach (var serviceType in services.Keys)
            {
                // Notify is picked out from the lambda and then closed over the service type, so
                // each instance is announced under its own type rather than as object.
                MethodExtensions.GetMethod(typeof(IExtensionObserverNotifier), () => _context.ExtensionNotifier.Notify<object>(null, _spec.ObjectId))
                    .MakeGenericMethod(serviceType)
                    .Invoke(_context.ExtensionNotifier, new object[] { services[serviceType], _spec.ObjectId });
            }
        }

        private void NotifyOfNewLoaded(Guid specObjectId, string installFolder)
        {
            _context.ExtensionNotifier?.Loaded(specObjectId, installFolder);
        }
    }
}
