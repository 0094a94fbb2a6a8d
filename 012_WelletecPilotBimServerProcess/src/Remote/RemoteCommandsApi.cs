/*
 * Routes incoming server commands to handlers that are registered by type. Each registration wraps
 * the handler in a ServerCommandMarshaller. The marshaller gets the server API's registration
 * method, two publishers that report success or failure, and the processor name. Its
 * CommandRequested delegate is stored under the handler's type. NotifyCommandRequested then passes
 * every incoming command to every stored delegate, whatever its key.
 */
using System.Collections.Concurrent;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.BimServer.Process.Remote;

internal class RemoteCommandsApi : IRemoteCommandsApi, IServerCommandCallback
{
    private readonly ConcurrentDictionary<Type, CommandRequestedDelegate> _commandListeners =
        new ConcurrentDictionary<Type, CommandRequestedDelegate>();
    private readonly string _commandProcessorName;
    private readonly IServerCommandApi _serverCommandApi;

    public RemoteCommandsApi(IServerCommandApi serverCommandApi, string commandProcessorName)
    {
        _commandProcessorName = commandProcessorName;
        _serverCommandApi = serverCommandApi;
    }

    public void RegisterCommandHandler<T>(T handler)
    {
        var commandHandler = new ServerCommandMarshaller<T>(
            handler,
            _serverCommandApi.RegisterCommandHandler,
            (id, data) => _serverCommandApi.PublishCommandResult(id, data, ServerCommandResult.Success),
            (id, data) => _serverCommandApi.PublishCommandResult(id, data, ServerCommandResult.Fail),
            _commandProcessorName);

        // A second handler registered under the same T replaces the earlier listener instead of
        // adding another one.
        _commandListeners[typeof(T)] = commandHandler.CommandRequested;
    }

    public void NotifyCommandRequested(string commandName, Guid requestId, byte[] data)
    {
        // Enumerating the ConcurrentDictionary does not throw if a registration happens during the
        // loop.
        foreach (var listener in _commandListeners.Values)
            listener.Invoke(commandName, requestId, data);
    }
}
