/*
 * A command table entry: its accepted names, help text, parameter labels, and a handler that gets
 * the whole argument array.
 */
using Welletec.Pilot.BimServer.Worker.Pipe;
using System.Collections.Generic;
using System.IO.Pipes;


namespace Welletec.Pilot.BimServer.pBimAdmin
{
    class CommandParams
    {
        public delegate void FunctionDelegate(string[] args);
        public List<string> Names;
        public string Description;
        public List<string> Params;
        public FunctionDelegate Function;
    }
}
