/*
 * Describes a source document passed to IObjectChangeBuilder.AddFile: name, source path, attached
 * files, attributes, content stream and timestamps.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Welletec.Pilot.ClientCore
{
    public interface IDocumentInfo
    {
        string Name { get; }
        string FullSourcePath { get; }
        List<string> AttachedSourceFiles { get; }
        Dictionary<string, string> Attributes { get; }

        Stream GetStream();
        DateTime CreationTime { get; }
        DateTime LastAccessTime { get; }
        DateTime LastWriteTime { get; }
    }
}
