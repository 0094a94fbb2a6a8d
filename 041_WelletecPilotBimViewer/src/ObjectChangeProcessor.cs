/*
 * Vetoes the actualization of a single model part whose file snapshots would repeat a file ID,
 * showing an info dialog instead; every other change set is accepted.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Welletec.Pilot.Bim.DataProvider;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Tools.SettingsSerialization;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.SDK;
using TypeNames = Welletec.Pilot.BimUtils.BimSystemTypeNames;

namespace Welletec.Pilot.BimViewer
{
    [Export(typeof(IObjectChangeProcessor))]
    public class ObjectChangeProcessor : IObjectChangeProcessor
    {
        private readonly IDialogService _dialogService;

        [ImportingConstructor]
        public ObjectChangeProcessor(IPilotDialogService pilotDialogService, ITabServiceProvider tabServiceProvider)
        {
            var settingsSerializer = new SettingsSerializer();
            // The dialog service is built once here with its own settings serializer and reused
            // for every check.
            _dialogService = new DialogService(pilotDialogService, settingsSerializer, tabServiceProvider);
        }

        public bool ProcessChanges(System.Collections.Generic.IEnumerable<DataObjectChange> changes, IObjectModifier modifier)
        {
            // Applies only when the batch holds exactly one change whose old object exists and is
            // of the model-part type.
            if (changes.Count() == 1 && changes.First().Old != null && changes.First().Old.Type.Name == TypeNames.ModelPart)
            {
                var prevSnapshots = changes.First().New.PreviousFileSnapshots;
                var currentSnapshot = changes.First().New.ActualFileSnapshot;

                // Union merges the current snapshot with the previous ones, dropping any equal
                // snapshot, then the IDs of all their files are counted with and without
                // duplicates; e.g. previous {1,2} and {3} plus current {2} give 4 IDs but 3
                // distinct, so the change is refused.
                var countInConsolidated = prevSnapshots.Union(new[] { currentSnapshot }).SelectMany(x => x.Files).Select(x => x.Id).Count();
                var countDistinctInConsolidated = prevSnapshots.Union(new[] { currentSnapshot }).SelectMany(x => x.Files).Select(x => x.Id).Distinct().Count();

                if (countInConsolidated != countDistinctInConsolidated)
                {
                    _dialogService.ShowInfo(Resources.PartOfTheConsolidatedModelCannotBeActualized, Resources.ActualizationOfPartOfTheConsolidatedModel);
                    // Returning false rejects the change.
                    return false;
                }
            }

            return true;
        }
    }
}
