using System;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.BimServer.Process.Remote
{
    /// <summary>
    /// Serves one handler as a server command named "INTERFACE_PROCESSOR" (for example
    /// "IBimOperationsManager_Pilot-BIM-Server"): registers that name with the server, decodes the
    /// calls the server passes on (a MarshallingMessage and the arguments, as the callers'
    /// proxies and the server's pretender write them), invokes the handler and publishes the
    /// result serialized with the transport's serializer, or the exception on failure.
    /// </summary>
    internal class ServerCommandMarshaller<T>
    {
        private readonly Action<Guid, byte[]> _publishSuccess;
        private readonly Action<Guid, byte[]> _publishFail;
        private readonly Unmarshaller _unmarshaller;

        public ServerCommandMarshaller(T handler, Action<string> registerCommand, Action<Guid, byte[]> publishSuccess,
            Action<Guid, byte[]> publishFail, string commandProcessorName)
        {
            _publishSuccess = publishSuccess;
            _publishFail = publishFail;
            _unmarshaller = new Unmarshaller(new HandlerImplementationFactory(handler));
            CommandName = typeof(T).Name + "_" + commandProcessorName;
            registerCommand(CommandName);
        }

        public string CommandName { get; }

        public async Task CommandRequested(string commandName, Guid requestId, byte[] data)
        {
            if (commandName != CommandName)
                return;

            byte[] result;
            try
            {
                var value = await _unmarshaller.CallAsync(new ByteCallData(data), m => Task.CompletedTask);
                result = Serialize(value);
            }
            catch (Exception ex)
            {
                _publishFail(requestId, ProtoExceptionInfo.GetExceptionData(ex));
                return;
            }
            _publishSuccess(requestId, result);
        }

        private static byte[] Serialize(object value)
        {
            if (value == null)
                return Array.Empty<byte>();
            using (var stream = new MemoryStream())
            {
                TransportSerializer.Serialize(stream, value);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Only the handler's interface is served, whatever interface name the call gives.
        /// </summary>
        private class HandlerImplementationFactory : IImplementationFactory
        {
            private readonly Implementation _implementation;

            public HandlerImplementationFactory(T handler)
            {
                _implementation = new Implementation(handler, typeof(T).Name);
            }

            public IImplementation GetImplementation(string interfaceName)
            {
                if (interfaceName != typeof(T).Name)
                    throw new NotImplementedException(interfaceName);
                return _implementation;
            }
        }
    }
}
