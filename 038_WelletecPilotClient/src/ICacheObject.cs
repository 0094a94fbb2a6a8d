/*
 * Contract for a client-side cached object: its identity, type, attributes, files and snapshots,
 * relations, children and data state. CacheObjectComparer sorts such objects by Type.Sort and
 * GetTitle.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client
{
    public interface ICacheObject
    {
        Guid Id { get; }
        /// <summary>
        /// Files is the only member that can be set through this interface; all the others are
        /// read-only.
        /// </summary>
        IReadOnlyList<INFile> Files { get; set; }
        bool IsInRecycleBin { get; }
        IReadOnlyCollection<DRelation> Relations { get; }
        string GetTitle();
        int TypeId { get; }
        INType Type { get; }
        IReadOnlyDictionary<string, object> Attributes { get; }
        IReadOnlyCollection<INFilesSnapshot> FilesSnapshots { get; }
        INFilesSnapshot SelectedSnapshot { get; }
        IReadOnlyCollection<DChild> Children { get; }

        DataState DataState { get; }
        bool IsActual { get; }
        DateTime Created { get; }
        bool IsDeleted { get; }
        Guid ParentId { get; }
        INObject DObject { get; }
    }
}
