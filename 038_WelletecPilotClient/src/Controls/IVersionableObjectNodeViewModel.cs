/*
 * Object node with file versions: it exposes the current files, the previous snapshot date,
 * snapshot view models, the currently versioned object, whether the actual version is selected and
 * an expandable versions list, and can restore the actual version.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls
{
    public interface IVersionableObjectNodeViewModel : ISortableObjectNodeViewModel, IObjectNodeViewModel
    {
        void RestoreActualVersion();
        IEnumerable<INFile> CurrentFiles { get; }
        DateTime? PreviousFileSnapshotDate { get; }
        IEnumerable<FileSnapshotViewModel> FileSnapshots { get; }
        IObject CurrentVersionedObject { get; }
        bool IsActualSelected { get; }
        bool IsVersionsExpanded { get; set; }
    }
}
