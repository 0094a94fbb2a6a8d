/*
 * Describes one admin command: the names it answers to, a description, parameter descriptions and
 * a delegate taking string arguments.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.BimServer.pBimAdmin
{
    class CommandParams
    {
        public List<string> Names;
        public string Description;
        //parameters description
        public List<string> Params;
        //commands function
        public delegate void FunctionDelegate(string[] args);
        public FunctionDelegate Function;
    }
}
