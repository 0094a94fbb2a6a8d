/*
 * One row of the admin client's command table: the names that select it, its help placeholders and
 * text, and its handler.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.ServerAdmin
{
    internal class CommandParams
    {
        public delegate void FunctionDelegate(string[] args);

        public readonly List<string> Names = new List<string>();
        public readonly List<string> Params = new List<string>();
        public string Description;
        public FunctionDelegate Function;
    }
}
