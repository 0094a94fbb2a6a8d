/*
 * Defines the handler and service contracts, plus an in-process service. That service dispatches
 * each invocation synchronously to the handler registered under the command name. It passes the
 * caller's callback straight through so the handler can report its result.
 */
using System.Collections.Concurrent;
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public interface IServerCommandHandler
    {
        void HandleCommand(string commandName, Guid requestId, byte[] data, Api.Contracts.IServerCallback callback);
    }

    public interface IServerCommandService
    {
        void RegisterCommandHandler(string commandName, IServerCommandHandler handler);
        void InvokeCommand(string commandName, Guid requestId, byte[] data, Api.Contracts.IServerCallback callback);
    }

    internal class ServerCommandService : IServerCommandService
    {
        /// <summary>
        /// Handlers are held by weak reference; a collected handler makes its name count as
        /// unregistered, and re-registering a name replaces the old handler.
        /// </summary>
        private readonly ConcurrentDictionary<string, WeakReference> _registrations = new ConcurrentDictionary<string, WeakReference>();

        public void RegisterCommandHandler(string commandName, IServerCommandHandler handler)
        {
            _registrations[commandName] = new WeakReference(handler);
        }

        public void InvokeCommand(string commandName, Guid requestId, byte[] data, Api.Contracts.IServerCallback callback)
        {
            if (!_registrations.TryGetValue(commandName, out var wr))
                throw new PilotServerException($"Command {commandName} handler is not registered");

            // Target is null once the handler has been collected, which yields the same error as a
            // name that was never registered.
            if (!(wr.Target is IServerCommandHandler handler))
                throw new PilotServerException($"Command {commandName} handler is not registered");

            try
            {
                handler.HandleCommand(commandName, requestId, data, callback);
            }
            catch
            {
                // Every exception from the handler becomes this one, and the original is not
                // attached.
                throw new PilotServerException($"Command {commandName} handler is not responding");
            }
            
        }
    }
}
