/*
 * Builds the command set for whichever remark item was last passed to InvalidateCommands. Each
 * command reads the shared _remark field when it runs, so one instance serves many items by being
 * pointed at a new one. The can-execute checks depend on _remark and on the opened popup's edit
 * flag, so InvalidateCommands must run after the item or the popup's edit state changes;
 * GoToEditMode and OnRemarkPopupClosing do this. State transition commands are built fresh on each
 * call from the remark type's state attribute and applied through the modifier. Viewpoints go
 * through a service obtained from a factory at the moment it is needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.BimViewer.Data.Services;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters;
using Welletec.Pilot.BimViewer.Viewer.Remarks.Items;
using Welletec.Pilot.BimViewer.Viewer.Remarks.Popup;
using Welletec.Pilot.BimViewer.Viewer.RenderView;
using Welletec.Pilot.BimViewer.Viewer.Viewpoints;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks
{
    /// <summary>
    /// The commands of one remark item (its list and sticker context menus and its popup): open its
    /// popup, edit it there, copy its link, share it, store the current view as its viewpoint, show its
    /// object at the remark's version, and move its state along the remark type's state machine.
    /// </summary>
    public class RemarkCommandsSource : IRemarkCommandsSource
    {
        /// <summary>
        /// The attribute looked up on the remark type and written by ChangeState; both use this one
        /// name, so they stay in step.
        /// </summary>
        private const string StateAttributeName = "state";

        private readonly RemarksController _remarksController;
        private readonly RenderViewerViewModel _renderViewerViewModel;
        private readonly IPilotServices _pilotServices;
        /// <summary>
        /// Called on each use rather than once, so the service may be missing at construction;
        /// UpdateRemarkViewPointCommand stays disabled while it returns null.
        /// </summary>
        private readonly Func<IViewpointsService> _viewpointsService;
        private readonly MainTabViewModel _mainTab;
        /// <summary>
        /// The item every command acts on; while it is null all six commands are disabled and no
        /// state transitions are offered.
        /// </summary>
        private IRemarkItem _remark;

        public RemarkCommandsSource(RemarksController remarksController, RenderViewerViewModel renderViewerViewModel,
            IPilotServices pilotServices, Func<IViewpointsService> viewpointsService, MainTabViewModel mainTab)
        {
            _remarksController = remarksController;
            _renderViewerViewModel = renderViewerViewModel;
            _pilotServices = pilotServices;
            _viewpointsService = viewpointsService;
            _mainTab = mainTab;

            // These checks are evaluated again only when InvalidateCommands raises
            // RaiseCanExecuteChanged.
            ShowRemarkPopupCommand = new DelegateCommand(ShowRemarkPopup, () => _remark != null);
            ShowSharingSettingsCommand = new DelegateCommand(
                () => _pilotServices.PilotDialogService.ShowSharingSettingsDialog(new[] { _remark.Id }), () => _remark != null);
            CopyLinkCommand = new DelegateCommand(
                () => UriHelper.CopyObjectUriToClipboard(_remark.Id, _pilotServices.ClientInfo.ConnectionString), () => _remark != null);
            // Disabled while the opened popup already edits this remark, so edit mode is not
            // entered twice.
            GoToEditModeCommand = new DelegateCommand(GoToEditMode, () => _remark != null && !IsPopupInEditMode());
            UpdateRemarkViewPointCommand = new DelegateCommand(UpdateRemarkViewPoint, () => _remark?.IsInitialized == true && _viewpointsService() != null);
            // A default revision time means the remark records no version to navigate to, so the
            // command stays disabled.
            NavigateToRemarkVersion = new DelegateCommand(
                () => _mainTab.SetSelectionAndNavigate(_remark.IfcNodeRevisionUtc, _remark.NodeId, false),
                () => _remark != null && _mainTab != null && _remark.IfcNodeRevisionUtc != default(DateTime));
        }

        public ICommand ShowRemarkPopupCommand { get; }

        public ICommand ShowSharingSettingsCommand { get; }

        public ICommand CopyLinkCommand { get; }

        public ICommand GoToEditModeCommand { get; }

        public ICommand UpdateRemarkViewPointCommand { get; }

        public ICommand NavigateToRemarkVersion { get; }

        /// <summary>
        /// The transitions the current person may make from the remark's state (or from the state
        /// machine's starting state), one command each, its Uid the target state's name.
        /// </summary>
        public IReadOnlyCollection<DelegateCommand> GetAvailableStateTransitionCommands()
        {
            // A null item, a null source or a type without the state attribute gives an empty
            // list, so no state menu is shown.
            var attribute = _remark?.Source?.Type.Attributes.FirstOrDefault(a => a.Name == StateAttributeName);
            if (attribute == null)
                return Array.Empty<DelegateCommand>();

            var transitionManager = _pilotServices.TransitionManager;
            // A remark with no state yet counts as being at the starting state, so a new remark
            // offers the transitions out of the start.
            var state = _remark.State?.Id ?? transitionManager.GetStartingState(attribute);
            var states = _pilotServices.Repository.GetUserStates().ToList();
            // Captured into each closure so a command made now changes this remark even after
            // _remark points at another item.
            var remarkId = _remark.Id;
            return transitionManager.GetAvailableTransitionsForState(attribute, state, _remark.Source.Attributes,
                    _pilotServices.Repository.GetCurrentPerson())
                .Select(transition => new DelegateCommand(() => ChangeState(remarkId, transition.StateTo))
                {
                    Uid = states.FirstOrDefault(s => s.Id == transition.StateTo)?.Name ?? transition.StateTo.ToString("N"),
                    Caption = transition.DisplayName
                })
                .ToList();
        }

        public void InvalidateCommands(IRemarkItem source)
        {
            // The item is replaced first because the checks raised below read the new value.
            _remark = source;
            foreach (var command in new[] { ShowRemarkPopupCommand, ShowSharingSettingsCommand, CopyLinkCommand, GoToEditModeCommand,
                         UpdateRemarkViewPointCommand, NavigateToRemarkVersion })
                ((DelegateCommand)command).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The remark's popup closing ends its edit mode: the commands are evaluated again.
        /// </summary>
        public void OnRemarkPopupClosing(IRemarkPopupViewModel popupViewModelViewModel)
        {
            // Only the current remark's popup triggers this; closing another remark's popup leaves
            // the commands as they are.
            if (_remark != null && popupViewModelViewModel?.Id == _remark.Id)
                InvalidateCommands(_remark);
        }

        private void ShowRemarkPopup()
        {
            // The remark is selected through the controller first, then its popup is opened.
            _remarksController.SelectRemark(_remark.Id, true, false);
            _remarksController.ShowRemarkPopup(_remark.Id);
        }

        private void GoToEditMode()
        {
            ShowRemarkPopup();
            // The popups controller may be missing or may show another remark's popup; the edit
            // flag is set only on this remark's popup.
            var popup = _renderViewerViewModel.PopupsController?.GetOpenedRemarkPopup();
            if (popup != null && popup.Id == _remark.Id)
                popup.IsInEditMode = true;
            // Raised again so GoToEditModeCommand turns disabled now that the popup is editing.
            InvalidateCommands(_remark);
        }

        private bool IsPopupInEditMode()
        {
            var popup = _renderViewerViewModel.PopupsController?.GetOpenedRemarkPopup();
            return popup != null && popup.Id == _remark.Id && popup.IsInEditMode;
        }

        /// <summary>
        /// The remark's viewpoint takes the current view; a remark without one gets a new one.
        /// </summary>
        private async void UpdateRemarkViewPoint()
        {
            // The item and the service are read once, so both branches act on the same remark and
            // service.
            var remark = _remark;
            var viewpointsService = _viewpointsService();
            // A viewpoint that has an id is updated in place with all its properties; otherwise a
            // new one is created from the remark's id and its stored loaded states.
            if (remark.ViewPoint?.Id != null)
                await viewpointsService.UpdateViewpointAsync(remark.ViewPoint.Id.Value, ViewpointProperties.All);
            else
                viewpointsService.CreateViewpoint(remark.Id, remark.StoreLoadedStates);
        }

        private void ChangeState(Guid remarkId, Guid stateTo)
        {
            // The attribute is written through the modifier and only committed by the Apply that
            // follows.
            _pilotServices.Modifier.EditById(remarkId).SetAttribute(StateAttributeName, stateTo);
            _pilotServices.Modifier.Apply();
        }
    }
}
