/*
 * Sends call data as a named server command through the projections repository. The name is
 * derived once from T's type name and an optional processor name. An Ok result returns the
 * response bytes, and an Error result throws the exception that TransportClient reads from those
 * bytes.
 */
using System.Threading.Tasks;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class ServerCommandCallService<T>:ICallService
    {
        private readonly IProjectionsRepository _repository;

        private readonly string _commandName;
        
        public ServerCommandCallService(IProjectionsRepository repository, string processorName = null)
        {
            _repository = repository;
            _commandName = CommandNameParser.GetCommandName(typeof(T).Name, processorName);
        }

        public async Task<byte[]> CallAsync(ICallData data, bool allowUnauthorizedCalls, bool preferCompressed, bool continueOnCapturedContext)
        {
            var result = await _repository.InvokeServerCommandAsync(_commandName, data.GetBytes());
        
            switch (result.Result)
            {
                case ServerCommandResult.Ok:
                    return result.Data;
                case ServerCommandResult.Error:
                    throw TransportClient.ReadException(result.Data);
            }

            // Reached for any result other than Ok or Error.
            throw new System.InvalidOperationException("Unable to deserialize server command response");
        }
    }
}
