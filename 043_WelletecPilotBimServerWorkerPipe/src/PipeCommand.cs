/*
 * Holds one pipe command: a name plus named string arguments, never null initially.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.BimServer.Worker.Pipe
{
    public class PipeCommand
    {
        public string CommandName;
        public Dictionary<string, string> Args = new Dictionary<string, string>();
    }
}
