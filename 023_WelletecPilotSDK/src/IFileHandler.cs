/*
 * Processes an input file and returns a bool, with the produced files in an out list; it also
 * receives the FileHandlerSource.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public interface IFileHandler
    {
        bool Handle(string inputFile, out List<string> outputFiles, FileHandlerSource source);
    }
}
