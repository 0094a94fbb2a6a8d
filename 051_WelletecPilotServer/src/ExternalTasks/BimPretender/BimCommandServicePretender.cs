/*
 * Stands in for an external-task queue by forwarding task calls to connected apps through the
 * server command service. CreateExternalTaskAsync picks the target app from the task type prefix,
 * cancellation goes to both apps, and updates are refused. Each call is serialized as a
 * MarshallingMessage header followed by its non-null arguments. It is wrapped as call data and
 * sent with a callback that ignores the result. The returned tasks therefore complete as soon as
 * the command is handed off, not when the app processes it.
 */
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.ServerCommandApi;
using Welletec.Pilot.Transport;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.ExternalTasks.BimPretender
{
    class BimCommandServicePretender : IExternalTaskLogic
    {
        private readonly IServerCommandService _serverCommandApi;

        /// <summary>
        /// App names become part of the command target, e.g.
        /// "IExternalTasksListenersContainer_Pilot-BIM-Server"; the prefixes are matched against
        /// the task type.
        /// </summary>
        private const string BIM_SERVER_NAME = "Pilot-BIM-Server";
        private const string BIM_SERVER_QUEUE_NAME_PREFIX = "pilot.bim";
        private const string CAD_FARM_NAME = "CAD Farm";
        private const string CAD_FARM_QUEUE_NAME_PREFIX = "pilot.cadfarm";

        public BimCommandServicePretender(IServerCommandService serverCommandApi)
        {
            _serverCommandApi = serverCommandApi;           
        }

        public async Task CreateExternalTaskAsync(Welletec.Pilot.DataClasses.DExternalTask task)
        {
            // The BIM prefix is tested first; a type matching neither prefix throws
            // ExternalTaskException and nothing is sent.
            if (task.Type.StartsWith(BIM_SERVER_QUEUE_NAME_PREFIX))
                await InvokeBimServerCommandAsync("IExternalTasksListenersContainer", "ProcessExternalTaskAsync", task);
            else if (task.Type.StartsWith(CAD_FARM_QUEUE_NAME_PREFIX))
                await InvokeCadFarmCommandAsync("IExternalTasksListenersContainer", "ProcessExternalTaskAsync", task);
            else throw new ExternalTaskException("Server not connected to RabbitMQ");

            
        }

        public Task UpdateExternalTaskAsync(Welletec.Pilot.DataClasses.DExternalTask task)
        {
            throw new ExternalTaskException("Server can not update external task.");
        }

        public async Task CancelTaskAsync(Guid taskId)
        {
            // Only the id is known here, not the type, so the cancel is sent to both apps one
            // after the other.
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
            // The params array satisfies IReadOnlyList, so arguments go to the serializer
            // unchanged.
            var bytes = SerializeCall(interfaceName, methodName, parameters);
            var callData = new MemoryStreamCallData(bytes).GetBytes();

            // Each call gets a fresh request id, and any result reported back is dropped by the
            // no-op callback.
            _serverCommandApi.InvokeCommand(interfaceName + "_" + appName, Guid.NewGuid(), callData, NoopCommandResultCallback.Instance);
            return Task.CompletedTask;
        }

        private MemoryStream SerializeCall(string interfaceName, string methodName, IReadOnlyList<object> args)
        {
            var result = new MemoryStream();
            // Nulls are not serialized; their positions are listed instead. For arguments (task,
            // null), ParamCount is 2, NullParamIndices holds 1 and only task follows the header.
            var marshallingMessage = new MarshallingMessage { Interface = interfaceName, Method = methodName, ParamCount = args.Count };
            for (int i = 0; i < args.Count; ++i)
            {
                if (args[i] == null)
                {
                    marshallingMessage.NullParamIndices.Add(i);
                }
            }
            TransportSerializer.Serialize(result, marshallingMessage);

            foreach (var param in args)
            {
                if (param != null)
                {
                    TransportSerializer.Serialize(result, param);
                }
            }

            // Rewound so the stream is read from its start rather than from where writing left it.
            result.Position = 0;
            return result;
        }

        /// <summary>
        /// Stateless callback shared through one static instance, since it ignores every
        /// notification.
        /// </summary>
        private sealed class NoopCommandResultCallback : IServerCommandResultCallback
        {
            public static readonly NoopCommandResultCallback Instance = new NoopCommandResultCallback();

            public void NotifyCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
            {
            }
        }
    }
}
