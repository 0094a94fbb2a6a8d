/*
 * Roots one export tab's tree at a model's folder. The constructor starts a load that fetches the
 * model, then its children, and hands the first child whose type name matches to the base class's
 * LoadAsync.
 */
using System;
using System.Linq;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data;
using Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.Service;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.View
{
    /// <summary>
    /// Root of one export tab: the model's folder of the given type, found among the model's
    /// children, with everything under it.
    /// </summary>
    public class RootExportConditionItem : ExportConditionItem
    {
        /// <summary>
        /// The base is given a null parent, since this node heads the tab's tree.
        /// </summary>
        public RootExportConditionItem(Guid dataObject, IObjectsRepository repository, IDialogService dialogService, IJournalsTypeProvider journalsTypeProvider,
            ObservableDictionary<Guid, IExportConditionItem> checkedItems, string folderTypeName, IConditionDependenciesCheckingManager dependenciesCheckingManager)
            : base(null, repository, dialogService, journalsTypeProvider, checkedItems, dependenciesCheckingManager)
        {
            ShowChildren = true;
            // Fire-and-forget: the constructor returns before the folder is found.
            LoadRootAsync(dataObject, folderTypeName);
        }

        public override bool IsRoot => true;

        private async void LoadRootAsync(Guid dataObject, string folderTypeName)
        {
            var model = await _repository.GetObjectAsync(dataObject, _dialogService.Dispatcher);
            // A model that can't be read or has no children leaves the root as it is: LoadAsync is
            // never called.
            if (model?.Children == null || !model.Children.Any())
                return;
            var children = await _repository.GetObjectsAsync(model.Children.ToArray(), _dialogService.Dispatcher);
            // When no child has the folder type name, FirstOrDefault yields null, and LoadAsync is
            // called with that null.
            await LoadAsync(children.FirstOrDefault(o => o.Type.Name == folderTypeName));
        }
    }
}
