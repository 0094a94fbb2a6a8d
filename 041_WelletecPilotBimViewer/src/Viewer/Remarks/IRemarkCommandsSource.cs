/*
 * Supplies the commands that remark items and their popups bind to. It also returns the state
 * transition commands as a read-only collection of DelegateCommand. InvalidateCommands receives
 * the remark item that triggered the change, and a popup reports that it is closing through
 * OnRemarkPopupClosing.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Welletec.Prism.Commands;
using Welletec.Pilot.BimViewer.Viewer.Remarks.Items;
using Welletec.Pilot.BimViewer.Viewer.Remarks.Popup;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks
{
    public interface IRemarkCommandsSource
    {
        ICommand ShowRemarkPopupCommand { get; }

        ICommand ShowSharingSettingsCommand { get; }

        ICommand CopyLinkCommand { get; }

        ICommand GoToEditModeCommand { get; }

        ICommand UpdateRemarkViewPointCommand { get; }

        ICommand NavigateToRemarkVersion { get; }

        IReadOnlyCollection<DelegateCommand> GetAvailableStateTransitionCommands();

        void InvalidateCommands(IRemarkItem source);

        void OnRemarkPopupClosing(IRemarkPopupViewModel popupViewModelViewModel);
    }
}
