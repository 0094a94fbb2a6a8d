/*
 * Controller with a Start call and a handler for each PipeCommand.
 */
using Welletec.Pilot.Pipes;

namespace Welletec.Pilot.Server.Pipes;

public interface IPipeCommandController
{
    void Start();
    void ProcessCommand(PipeCommand command);
}
