/*
 * Hosts draft search in a tab, wiring the draft search view model to navigation and the document
 * preview. Selection changes drive the preview, while the two navigate events open either the
 * clicked object or the object it references. The tab keeps almost no state: most tab lifecycle
 * members do nothing, its saved state is only its type, and it asks to be closed rather than
 * reconnected.
 */
using System;
using System.Linq;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.TabDocumentPreview;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.Client.Properties;


namespace Welletec.Pilot.Client.DraftSearch
{
    internal class DraftSearchTabViewModel : PropertyChangedBase, ITabContentVewModel, ICanClose
    {
        private readonly TabDocumentPreviewModel _documentPreviewModel;
        private readonly INavigationProvider _navigationProvider;
        private readonly CollapsiblePanelViewModel _collapsiblePanelViewModel;

        /// <summary>
        /// Rejects any null argument, sets the tab title, subscribes to three draft search events
        /// and builds the collapsible panel from the search and preview models.
        /// </summary>
        public DraftSearchTabViewModel(DraftSearchViewModel draftSearchViewModel,
            TabDocumentPreviewModel documentPreviewModel, INavigationProvider navigationProvider, ITitleChangeProvider titleChangeProvider)
        {
            if (draftSearchViewModel == null)
                throw new ArgumentNullException(nameof(draftSearchViewModel));
            if (documentPreviewModel == null)
                throw new ArgumentNullException(nameof(documentPreviewModel));
            if (navigationProvider == null)
                throw new ArgumentNullException(nameof(navigationProvider));
            if (titleChangeProvider == null)
                throw new ArgumentNullException(nameof(titleChangeProvider));

            _documentPreviewModel = documentPreviewModel;
            _navigationProvider = navigationProvider;
            titleChangeProvider.ChangeTitle(Icons.Instance.DraftSearchIcon, Resources.DraftSearch, string.Empty);
            draftSearchViewModel.NavigateToItemClicked += DraftSearchOnNavigateToItemClicked;
            draftSearchViewModel.SelectionChanged += DraftSearchOnSelectionChanged;
            draftSearchViewModel.NavigateToSourceItemClicked += DraftSearchViewModelOnNavigateToSourceItemClicked;
            _collapsiblePanelViewModel = new CollapsiblePanelViewModel(draftSearchViewModel, documentPreviewModel);
        }

        public CollapsiblePanelViewModel CollapsiblePanelViewModel => _collapsiblePanelViewModel;

        /// <summary>
        /// Always allows closing, since the tab holds nothing to save.
        /// </summary>
        public bool CanClose(Action bringIntoView)
        {
            return true;
        }

        public void Clear(bool isClose = false)
        {
        }

        public void NotifyOrgUnitChanged()
        {
        }

        public void OnLocationChanged()
        {
        }

        public void Reconnect(IContextWrapper context, IMultiSelectManager multiSelectManager)
        {
        }

        /// <summary>
        /// Returning true closes the tab on reconnect, which is why Reconnect is empty.
        /// </summary>
        public bool CloseOnReconnect()
        {
            return true;
        }

        /// <summary>
        /// Only the tab type is recorded, and ApplyTabState ignores any state it is given.
        /// </summary>
        public TabS GetTabState()
        {
            return new TabS { TabType = TabType.DraftSearch };
        }

        public void ApplyTabState(TabS state)
        {
        }

        /// <summary>
        /// Always false, so navigation targets are never handled by this tab.
        /// </summary>
        public bool NavigateTo(NavigationTarget navigationTarget)
        {
            return false;
        }

        public void SetIsActive(bool isActive)
        {
        }

        private void DraftSearchOnNavigateToItemClicked(object sender, ObjectEventArgs e)
        {
            _navigationProvider.ShowObject(e.Object.Id);
        }

        private void DraftSearchViewModelOnNavigateToSourceItemClicked(object sender, ObjectEventArgs e)
        {
            // DRelation is compared with its default value to detect no match. For example, if an
            // object has no ReferenceFrom relation, FirstOrDefault returns default and nothing is
            // shown.
            var relation = e.Object.Relations.FirstOrDefault(x => x.Type == RelationType.ReferenceFrom);
            if (!relation.Equals(default(DRelation)))
                _navigationProvider.ShowObject(relation.TargetId);
        }

        private void DraftSearchOnSelectionChanged(object sender, ObjectEventArgs objectEventArgs)
        {
            // Any pending load is cancelled first, so a load started for the previous selection
            // cannot finish after the new one.
            _documentPreviewModel.CancelFileLoadOperation();
            var objItem = objectEventArgs.Object;
            var point = objectEventArgs.Point;
            // A null object means nothing is selected, so the preview is cleared instead of
            // loaded.
            if (objItem == null)
            {
                _documentPreviewModel.ClearDisplayedFile();
                return;
            }
            // The preview shows the files of the object's actual file snapshot at the point
            // supplied with the event.
            _documentPreviewModel.DisplayFiles(objItem.ActualFileSnapshot.Files, objItem, point, true, true);
        }
    }
}
