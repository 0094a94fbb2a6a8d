/*
 * View of a document object: its id, files, type, attributes, relations, children, parent, file
 * snapshots, state flags and creation time. Files is the only settable member; DObject exposes an
 * INObject, and SavableMainFile gives the file to save.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client
{
    public interface IDocumentObject
    {
        Guid Id { get; }
        IReadOnlyList<INFile> Files { get; set; }
        bool IsInRecycleBin { get; }
        IReadOnlyCollection<DRelation> Relations { get; }
        string GetTitle();
        INType Type { get; }
        IReadOnlyDictionary<string, object> Attributes { get; }
        IReadOnlyCollection<INFilesSnapshot> PreviousFileSnapshots { get; }
        INFilesSnapshot SelectedSnapshot { get; }
        IReadOnlyCollection<DChild> Children { get; }
        bool IsActual { get; }
        DateTime Created { get; }
        bool IsDeleted { get; }
        Guid ParentId { get; }
        INObject DObject { get; }
        INFile SavableMainFile { get; }
    }
}
