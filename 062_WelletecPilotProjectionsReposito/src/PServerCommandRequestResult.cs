/*
 * Pairs the raw bytes of a server command response with its ServerCommandResult, both fixed at
 * construction.
 */
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class PServerCommandRequestResult
    {
        public PServerCommandRequestResult(byte[] data, ServerCommandResult result)
        {
            this.Data = data;
            Result = result;
        }
        public byte[] Data { get; }
        public ServerCommandResult Result { get; }
    }
}
