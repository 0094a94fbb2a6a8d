/*
 * Carries a command name and named string arguments; Args stays null until assigned.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.BimServer.Worker.Pipe
{
    public class PipeCommand
    {
        public string CommandName;
        public Dictionary<string, string> Args;
    }
}
