/*
 * A command for the admin pipe: a command name plus string arguments keyed by name.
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
