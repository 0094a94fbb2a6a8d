/*
 * Request sent as JSON over the pipe: a command name plus string arguments, with Args starting as
 * an empty dictionary.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Pipes
{
    public class PipeCommand
    {
        public string CommandName { get; set; }
        public Dictionary<string, string> Args { get; set; } = new Dictionary<string, string>();
    }
}
