/*
 * Describes a document through its name, full source path, attached source files and additional
 * files, signatures, a KeepContentUnchanged flag, an attribute map and UTC creation, access and
 * write times. GetStream opens its content. The lists and the dictionary are mutable types, so
 * callers receive instances they can change.
 */
namespace Welletec.Pilot.DataModifier
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Welletec.Pilot.DataClasses;

    public interface IDocumentInfo
    {
        string Name { get; }

        string FullSourcePath { get; }

        List<string> AttachedSourceFiles { get; }

        List<string> AdditionalFiles { get; }

        List<DocumentSignature> Signatures { get; }

        bool KeepContentUnchanged { get; }

        Dictionary<string, string> Attributes { get; }

        Stream GetStream();

        DateTime CreationTimeUtc { get; }

        DateTime LastAccessTimeUtc { get; }

        DateTime LastWriteTimeUtc { get; }
    }
}
