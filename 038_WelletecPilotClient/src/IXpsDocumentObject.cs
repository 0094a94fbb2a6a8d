/*
 * Declares the members a client document object exposes: its id, its files, its previous and
 * selected file snapshots, relations, children, attributes, type, creation time, parent and state
 * flags. Files is the only settable member; all the others are read-only.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client
{
    public interface IXpsDocumentObject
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
