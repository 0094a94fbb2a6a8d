/*
 * Turns an ICallService call into a named server command sent through the projections repository.
 * It blocks until the command's task finishes, then returns the response bytes or throws an
 * exception based on the result code.
 */
namespace Welletec.Pilot.ClientCore
{
    using Welletec.Pilot.Transport;

    public class ServerCommandCallService<T> : ICallService
    {
        private readonly IProjectionsRepository _repository;
        private readonly string _commandName;

        public ServerCommandCallService(IProjectionsRepository repository, string processorName = null)
        {
            _repository = repository;
            // The command name is built once from the simple name of T and the optional processor
            // name, and is reused for every Call.
            _commandName = CommandNameParser.GetCommandName(typeof(T).Name, processorName);
        }

        public byte[] Get(string data)
        {
            throw new System.NotSupportedException();
        }

        public byte[] Call(ICallData data)
        {
            // GetAwaiter().GetResult() blocks the calling thread until the task completes. If the
            // task fails, its exception is rethrown as is rather than wrapped in an
            // AggregateException.
            var response = _repository.InvokeServerCommand(_commandName, data.GetBytes()).GetAwaiter().GetResult();
            switch (response.Result)
            {
                case SDK.ServerCommandResult.Success:
                    return response.Data;
                case SDK.ServerCommandResult.Exception:
                    throw TransportClient.ReadException(response.Data);
                // Reached for any result code other than Success or Exception.
                default:
                    throw new System.InvalidOperationException("Unable to deserialize server command response");
            }
        }
    }
}
