/*
 * Document processor that checks by file name and type name whether it applies, receives setting
 * notifications, and processes streams or a file path; each stream overload returns a Stream, and
 * Dispose is declared directly on the interface.
 */
using System.Collections.Generic;
using System.IO;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Common
{
    public interface IDocumentProcessor
    {
        bool CanProcess(string inputFileName, string typeName);
        void Notify(string key, ISettingValue value);
        Stream Process(Stream inputFile, string fileName, Dictionary<string, string> toReplace);
        Stream Process(Stream inputFile, string fileName, IObject document, IObject parent, string typeName);
        void Process(string inputFilePath, IObject document);
        void Dispose();
    }
}
