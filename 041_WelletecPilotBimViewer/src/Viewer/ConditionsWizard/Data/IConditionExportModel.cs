/*
 * Minimal shape of an exported condition: id, parent id, folder flag and display name.
 */
using System;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Data
{
    public interface IConditionExportModel
    {
        Guid Id { get; }
        Guid ParentId { get; }

        bool  IsFolder { get; }

        string DisplayName { get;  }
    }
}
