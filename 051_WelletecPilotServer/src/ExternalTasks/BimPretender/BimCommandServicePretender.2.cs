/*
 * Passes external task operations to remote applications through the server command service
 * instead of a message queue. The task type prefix picks the target application, and each call is
 * serialized as a header message followed by the non-null arguments. Commands are sent without
 * waiting: results go to a callback that ignores them, and the returned tasks are already
 * complete.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.ServerCommandApi;
using Welletec.Pilot.Transport;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.ExternalTasks.BimPretender;

internal class BimCommandServicePretender : IExternalTaskLogic
{
    // Хардкод!!! Imyaserver - BimAppName
    const string BIM_SERVER_NAME = "Pilot-BIM-Server";
    /// <summary>
    /// Compared with StartsWith against task.Type, which is case-sensitive: a type such as
    /// "pilot.bim.x" goes to the BIM application.
    /// </summary>
    private const string BIM_SERVER_QUEUE_NAME_PREFIX = "pilot.bim";

    // Хардкод!!! CadfarmGateAppName
    const string CAD_FARM_NAME = "CAD Farm";
    private const string CAD_FARM_QUEUE_NAME_PREFIX = "pilot.cadfarm";

    private readonly IServerCommandService _serverCommandApi;

    public BimCommandServicePretender(IServerCommandService serverCommandApi)
    {
        _serverCommandApi = serverCommandApi;
    }

    public async Task CreateExternalTaskAsync(DExternalTask task)
    {
        // The BIM prefix is tested first; a type matching neither prefix throws
        // ExternalTaskException, and a null Type throws NullReferenceException.
        if(task.Type.StartsWith(BIM_SERVER_QUEUE_NAME_PREFIX))
            await InvokeBimServerCommandAsync("IExternalTasksListenersContainer", "ProcessExternalTaskAsync", task);
        else if(task.Type.StartsWith(CAD_FARM_QUEUE_NAME_PREFIX))
            await InvokeCadFarmCommandAsync("IExternalTasksListenersContainer", "ProcessExternalTaskAsync", task);
        else
            throw new ExternalTaskException("Server not connected to RabbitMQ");
    }

    public Task UpdateExternalTaskAsync(DExternalTask task)
    {
        throw new ExternalTaskException("Server can not update external task.");
    }

    /// <summary>
    /// A task id alone does not say which application owns the task, so the cancellation is sent to
    /// both.
    /// </summary>
    public async Task CancelTaskAsync(Guid taskId)
    {
        await InvokeBimServerCommandAsync("IExternalTasksListenersContainer", "CancelTaskAsync", taskId);
        await InvokeCadFarmCommandAsync("IExternalTasksListenersContainer", "CancelTaskAsync", taskId);
    }

    private Task InvokeBimServerCommandAsync(string interfaceName, string methodName, params object[] parameters)
    {
        return InvokeCommandAsync(BIM_SERVER_NAME, interfaceName, methodName, parameters);
    }

    private Task InvokeCadFarmCommandAsync(string interfaceName, string methodName, params object[] parameters)
    {
        return InvokeCommandAsync(CAD_FARM_NAME, interfaceName, methodName, parameters);
    }

    private Task InvokeCommandAsync(string appName, string interfaceName, string methodName, params object[] parameters)
    {
        var memoryStreamData = new MemoryStreamCallData(SerializeCall(interfaceName, methodName, parameters));
        // The command name joins the interface and application names, e.g.
        // "IExternalTasksListenersContainer_CAD Farm"; each request gets a fresh Guid, and
        // Task.CompletedTask is returned whatever the remote side does.
        _serverCommandApi.InvokeCommand(interfaceName + "_" + appName, Guid.NewGuid(), memoryStreamData.GetBytes(), NoopCommandResultCallback.Instance);
        return Task.CompletedTask;
    }

    private MemoryStream SerializeCall(string interfaceName, string methodName, IReadOnlyList<object> args)
    {
        var stream = new MemoryStream();

        // The header carries the argument count and the positions of null arguments, so the
        // receiver can rebuild the argument list. Example: arguments (a, null, b) give ParamCount
        // 3, NullParamIndices [1], and the stream holds the header, then a, then b.
        var message = new MarshallingMessage { Interface = interfaceName, Method = methodName, ParamCount = args.Count };

        for(var i = 0; i < args.Count; i++)
        {
            if(args[i] == null)
            {
                message.NullParamIndices.Add(i);
            }
        }

        TransportSerializer.Serialize(stream, message);
        foreach(var arg in args)
        {
            if(arg != null)
            {
                TransportSerializer.Serialize(stream, arg);
            }
        }
        // Rewinds the stream so that reading starts at the header.
        stream.Position = 0;
        return stream;
    }

    /// <summary>
    /// A single shared callback that discards every result, since sending is fire-and-forget.
    /// </summary>
    private sealed class NoopCommandResultCallback : IServerCommandResultCallback
    {
        public static readonly NoopCommandResultCallback Instance = new NoopCommandResultCallback();

        public void NotifyCommandResult(Guid requestId, byte[] data, Pilot.Server.Api.Contracts.ServerCommandResult result)
        {
        }
    }
}
