/*
 * Host view model contract for journals: filter words, a command to open a journal, the model part
 * keys, and nullable lookups of the actual version of a model part or of the coordination model.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    public interface IJournalsHostViewModel
    {
        string[] FilterWords { get; }

        ICommand FallIntoJournalCommand { get; }

        List<BimModelPartKey> ModelParts { get; }

        DateTime? GetModelPartActualVersion(Guid modelPartId);

        DateTime? GetCoordinationModelActualVersion();
    }
}
