/*
 * Forms the root of the search set selection tree, built with a null source and always showing its
 * children. The constructor starts an async void load, so the tree fills in after construction
 * returns, and exceptions from the load are not passed back to the caller. The load fetches the
 * coordination model object and its children, then passes the single child of type
 * "bim_searchSetsFolder" to LoadDirectoryAsync.
 */
using System;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.SDK;
using System.Linq;
using Welletec.Pilot.BimViewer.Data;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.Dialogs
{
    public class RootSearchSetSelectionItem : SearchSetSelectionItem
    {
        private Guid _coordinationModel;

        public RootSearchSetSelectionItem(Guid dataObject, IObjectsRepository repository, IDialogService dialogService, ISearchSetTypeProvider typeProvider) : base(null, repository, dialogService, typeProvider)
        {
            ShowChildren = true;
            _coordinationModel = dataObject;
            LoadRootSearchDirectoryAsync(_coordinationModel, repository, dialogService);
        }

        private async void LoadRootSearchDirectoryAsync(Guid coordinationModel, IObjectsRepository repository,
            IDialogService dialogService)
        {
            var coordinationModelObject = await repository.GetObjectAsync(coordinationModel, dialogService.Dispatcher);
            // If the model has no children, nothing is loaded and the root stays empty.
            if (coordinationModelObject.Children != null)
            {
                var objects = await repository.GetObjectsAsync(coordinationModelObject.Children.ToArray(), dialogService.Dispatcher);
                // SingleOrDefault gives null when there is no such folder and throws if there are
                // several.
                var item = objects.SingleOrDefault(o => o.Type.Name == "bim_searchSetsFolder");
                LoadDirectoryAsync(item);
            }
        }

        public override bool IsRoot => true;
    }
}
