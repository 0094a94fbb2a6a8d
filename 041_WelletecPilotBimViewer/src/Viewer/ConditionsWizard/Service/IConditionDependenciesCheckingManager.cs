/*
 * Registers an export item together with a read-only list of dependent item ids.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.View;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Service
{
    public interface IConditionDependenciesCheckingManager
    {
        void AddItemWithDependencies(IExportConditionItem item, IReadOnlyList<Guid> dependentItemIds);
    }
}
