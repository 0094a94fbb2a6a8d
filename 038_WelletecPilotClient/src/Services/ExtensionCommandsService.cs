/*
 * Keeps a map from command id to the command handler supplied by extensions, and runs a command by
 * looking up its handler and passing the raw argument bytes through. It subscribes to the
 * extensions observer in the constructor. Each notification rebuilds the map from scratch using
 * the observer's current handlers, so Invoke and GetAvailableCommands always reflect the latest
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK.Commands;

namespace Welletec.Pilot.Client.Services
{
    internal class ExtensionCommandsService : IExtensionCommandsService, IListener<ICommandHandler>, IDispatchingListener
    {
        private readonly IExtensionsObserver _extensionsObserver;
        /// <summary>
        /// Keyed by CommandId; when two handlers share an id, the one registered later replaces the
        /// earlier one.
        /// </summary>
        private readonly Dictionary<Guid, ICommandHandler> _handlers = new();
        private IContextThreadDispatcher _dispatcher;
        public IContextThreadDispatcher Dispatcher => _dispatcher;

        public ExtensionCommandsService(IExtensionsObserver extensionsObserver, IContextThreadDispatcher dispatcher)
        {
            _extensionsObserver = extensionsObserver;
            _extensionsObserver.Subscribe<ICommandHandler>(this);
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// An id with no registered handler throws CommandHandlerNotFoundException; no fallback
        /// result is returned.
        /// </summary>
        public byte[] Invoke(Guid commandId, byte[] args)
        {
            if (_handlers.TryGetValue(commandId, out ICommandHandler handler))
            {
                return handler.Handle(args);
            }
            else
            {
                throw new CommandHandlerNotFoundException(commandId);
            }
        }

        public IEnumerable<CommandDescription> GetAvailableCommands()
        {
            return _handlers.Values.Select(c => new CommandDescription(c.CommandId, c.Description));
        }

        /// <summary>
        /// The passed sequence is ignored: the map is cleared and refilled from the observer's
        /// GetService result, so handlers that are no longer provided are dropped.
        /// </summary>
        public void Notify(IEnumerable<ICommandHandler> e)
        {
            _handlers.Clear();
            foreach(var handler in _extensionsObserver.GetService<ICommandHandler>())
            {
                RegisterHandler(handler);
            }
        }

        private void RegisterHandler(ICommandHandler handler)
        {
            _handlers[handler.CommandId] = handler;
        }
    }
}
