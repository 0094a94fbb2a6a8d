/*
 * Handles one command identified by CommandId, taking and returning raw byte arrays, so any
 * serialization is left to the two sides.
 */
using System;

namespace Welletec.Pilot.SDK.Commands
{
    public interface ICommandHandler
    {
        Guid CommandId { get; }
        string Description { get; }
        byte[] Handle(byte[] args);
    }
}
