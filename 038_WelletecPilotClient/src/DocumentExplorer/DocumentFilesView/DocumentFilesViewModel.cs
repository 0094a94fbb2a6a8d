/*
 * Shows a document's files and adds three publish actions to its toolbar: plain publish, publish
 * with a reason, and append publish. The constructor builds a delegate command for each action.
 * All three are gated by CanPublish, and append publish also needs an XPS- or PDF-like file in the
 * item's actual snapshot. Each action acts only on a single selected node. It mounts the storage
 * item when that node has no storage path, then waits for PathExists on the item. Only a non-empty
 * path lets it run the matching commit command inherited from the base class. The invalidation
 * overrides keep these commands' enabled state in step with the base class's changes, and the
 * visibility overrides answer from the base commands' IsVisible.
 */
using Welletec.Pilot.Client.PilotStorage;
using Welletec.Pilot.Common;
using Welletec.Pilot.PluginLoader.ClientHost.TabsExtension;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.Toolbars;
using Microsoft.Practices.Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Client.DocumentExplorer.DocumentFilesView
{
    public class DocumentFilesViewModel : DocumentFilesViewModelBase, ITitleProvider, ILinkedTab
    {
        private readonly DelegateCommand _publishToolbarCommand;
        private readonly DelegateCommand _publishWithReasonToolbarCommand;
        private readonly DelegateCommand _appendPublishToolbarCommand;
        /// <summary>
        /// Assigned once in the constructor and returned unchanged by TabId, so every instance
        /// reports the same tab id.
        /// </summary>
        private readonly Guid _tabId;

        public DocumentFilesViewModel(IObject storageItem, Client.Common.IViewModelContext viewModelContext)
            : base(storageItem, viewModelContext)
        {
            _tabId = Guid.Parse("702df47a-2854-4247-8437-709660baeddb");
            _publishToolbarCommand = new DelegateCommand(Publish, CanPublish){Caption = Client.Properties.Resources.PublishCommandCaption};
            _publishWithReasonToolbarCommand = new DelegateCommand(PublishWithReason, CanPublish) { Caption = Client.Properties.Resources.PublishWithReasonCommandCaption };
            _appendPublishToolbarCommand = new DelegateCommand(AppendPublish, CanAppendPublish) { Caption = Welletec.Pilot.ProjectionsRepository.Properties.Resources.AppendPublishCommand };
        }

        public override DocumentFilesUsage DocumentFilesUsage => DocumentFilesUsage.NonAutoDatastream;

        protected override void BuildToolbar(ToolbarBuilder builder)
        {
            base.BuildToolbar(builder);
            // Clicking the split button itself runs plain publish.
            var tbiPublish = builder.AddSplitButtonItem("tbiPublish", 0)
                .WithCommand(_publishToolbarCommand)
                .WithIcon(Icons.Instance.PublishIcon);

            // The submenu items are added only when the submenu is requested, not while the
            // toolbar is built. Plain publish is listed again at index 0 so the dropdown offers
            // all three actions.
            tbiPublish.SubmenuRequested += (s, a) =>
            {
                a.Builder.AddButtonItem("tbiPublish", 0).WithCommand(_publishToolbarCommand);
                a.Builder.AddButtonItem("tbiPublishWithReason", 1).WithCommand(_publishWithReasonToolbarCommand);
                a.Builder.AddButtonItem("tbiAppendPublish", 2).WithCommand(_appendPublishToolbarCommand);
                return;
            };
        }


        /// <summary>
        /// Re-raising CanExecuteChanged here and in InvalidateCommands makes the buttons query
        /// CanPublish and CanAppendPublish again after the base class refreshes its properties or
        /// commands.
        /// </summary>
        protected override void InvalidateProperties()
        {
            base.InvalidateProperties();
            _publishToolbarCommand?.RaiseCanExecuteChanged();
            _publishWithReasonToolbarCommand?.RaiseCanExecuteChanged();
            _appendPublishToolbarCommand.RaiseCanExecuteChanged();
        }

        protected override void InvalidateCommands()
        {
            base.InvalidateCommands();
            _publishToolbarCommand?.RaiseCanExecuteChanged();
            _publishWithReasonToolbarCommand?.RaiseCanExecuteChanged();
            _appendPublishToolbarCommand.RaiseCanExecuteChanged();
        }


        /// <summary>
        /// These overrides each return IsVisible of the matching command held by the base class, so
        /// visibility rules live in those commands.
        /// </summary>
        public override bool PublishAndCommitVisible()
        {
            return _publishAndCommitCommand.IsVisible();
        }

        public override bool AppendPublishAndCommitVisible()
        {
            return _appendPublishAndCommitCommand.IsVisible();
        }

        public override bool LockVisible()
        {
            return _lockCommand.IsVisible();
        }

        public override bool UnlockVisible()
        {
            return _unlockCommand.IsVisible();
        }

        public override bool FreezeVisible()
        {
            return _freezeCommand.IsVisible();
        }

        public override bool UnfreezeVisible()
        {
            return _unfreezeCommand.IsVisible();
        }

        public override bool ShowPropertiesDialog()
        {
            return _showPropertiesDialogCommand.IsVisible();
        }

        public override bool CopyLinkVisible()
        {
            return _copyLinkCommand.IsVisible();
        }

        public override bool ShowChatDialogVisible()
        {
            return _showChatCommand.IsVisible();
        }

        public override bool ShareSettingsVisible()
        {
            return _sharingSettingsCommand.IsVisible();
        }

        public override bool ShowHistoryVisible()
        {
            return _showHistoryCommand.IsVisible();
        }

        public override bool SubscribeVisible()
        {
            return _subscribeCommand.IsVisible();
        }

        public override bool UnsubscribeVisible()
        {
            return _unsubscribeCommand.IsVisible();
        }

        private void Publish()
        {
            // Zero or several selected nodes make the action a no-op, as does a null entry.
            if (SelectedNodes.Length != 1)
                return;
            var selectedNode = SelectedNodes[0];
            if (selectedNode == null)
                return;
            // A null or empty storage path for the selected node triggers a mount of the whole
            // storage item to the DCS target, with an empty id list and DateTime.MinValue, before
            // the existence check.
            if (string.IsNullOrEmpty(_viewModelContext.PilotStorage.GetStoragePath(selectedNode.Id)))
                _viewModelContext.PilotStorage.Mount(StorageItem.Id, MountTarget.DCS, new List<Guid>(), DateTime.MinValue);
            // The commit runs inside the continuation once PathExists completes. A faulted task or
            // a null or empty result drops the publish without any message.
            _viewModelContext.PilotStorage.PathExists(StorageItem.Id).ContinueWith(res =>
            {
                if (res.IsFaulted) return;
                if (String.IsNullOrEmpty(res.Result)) return;
                _publishAndCommitCommand.Execute();
            });
        }
        private void PublishWithReason()
        {
            if (SelectedNodes.Length != 1)
                return;
            var selectedNode = SelectedNodes[0];
            if (selectedNode == null)
                return;

            // The reason is collected before any mounting, so a cancelled dialog leaves storage
            // untouched.
            var vmReasonDialog = new NewVersionReasonViewModel(_storageItem.Title, NewVersionReasonViewModel.TitleType.Publish);
            var result = _dialogService.ShowDialog(vmReasonDialog, Welletec.Pilot.Controls.Dialogs.DialogService.DialogOptions.FixedSizeDialogOptions);
            // Only an explicit false result cancels the action.
            if (result == false)
                return;

            // A null or empty reason from the dialog is passed on as string.Empty.
            string reason = string.Empty;
            if (!string.IsNullOrEmpty(vmReasonDialog.Reason))
                reason = vmReasonDialog.Reason ?? "";

            if (string.IsNullOrEmpty(_viewModelContext.PilotStorage.GetStoragePath(selectedNode.Id)))
                _viewModelContext.PilotStorage.Mount(StorageItem.Id, MountTarget.DCS, new List<Guid>(), DateTime.MinValue);
            _viewModelContext.PilotStorage.PathExists(StorageItem.Id).ContinueWith(res =>
            {
                if (res.IsFaulted) return;
                if (String.IsNullOrEmpty(res.Result)) return;
                // The reason was captured before the asynchronous wait, so the text confirmed in
                // the dialog is what gets committed.
                _publishWithReasonAndCommitCommand.Execute(reason);
            });
        }
        private bool IsAppendPublishToolbarCommandVisible()
        {
            // Returns true as soon as one file name is judged XPS- or PDF-like. For example, a
            // snapshot with a single matching file gives true, and an empty snapshot makes
            // FirstOrDefault return null, giving false.
            return StorageItem.ActualFileSnapshot.Files.ToList().FirstOrDefault(f => FileExtensionHelper.IsXpsOrPdfAlike(f.Name)) != null;
        }

        private bool CanAppendPublish()
        {
            // The snapshot check runs first, so CanPublish is consulted only when the item has a
            // suitable file.
            return IsAppendPublishToolbarCommandVisible() && CanPublish();
        }

        private void AppendPublish()
        {
            // Follows the same selection, mount and existence steps as Publish, but ends in the
            // append commit command.
            if (SelectedNodes.Length != 1)
                return;
            var selectedNode = SelectedNodes[0];
            if (selectedNode == null)
                return;
            if (string.IsNullOrEmpty(_viewModelContext.PilotStorage.GetStoragePath(selectedNode.Id)))
                _viewModelContext.PilotStorage.Mount(StorageItem.Id, MountTarget.DCS, new List<Guid>(), DateTime.MinValue);
            _viewModelContext.PilotStorage.PathExists(StorageItem.Id).ContinueWith(res =>
            {
                if (res.IsFaulted) return;
                if (String.IsNullOrEmpty(res.Result)) return;
                _appendPublishAndCommitCommand.Execute();
            });
        }

        #region ITitleProvider members
        /// <summary>
        /// The title is a fixed resource string and does not depend on the document shown.
        /// </summary>
        public override string Title => VisualElements.Properties.Resources.Files;

        public Guid TabId => _tabId;

        #endregion
    }
}
