/*
 * Files panel view model for the templates manager. It reuses the document files view with the
 * Templates usage, turns off file attribute updates, and always hides the lock, unlock, freeze,
 * unfreeze and chat entries. The remaining visibility checks go to command objects inherited from
 * the base class, so those entries appear whenever the commands allow.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.DocumentExplorer.DocumentFilesView;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.DocumentTemplates
{
    internal class TemplateManagerFilesViewModel : DocumentFilesViewModelBase
    {
        public TemplateManagerFilesViewModel(IObject storageItem, IViewModelContext viewModelContext)
            : base(storageItem, viewModelContext)
        {
        }

        public override DocumentFilesUsage DocumentFilesUsage => DocumentFilesUsage.Templates;

        protected override bool SupportsUpdateFileAttributes => false;

        public override bool LockVisible()
        {
            return false;
        }

        public override bool UnlockVisible()
        {
            return false;
        }

        public override bool FreezeVisible()
        {
            return false;
        }

        public override bool UnfreezeVisible()
        {
            return false;
        }

        /// <summary>
        /// Returns visibility, not a dialog result: it asks the inherited properties command
        /// whether it is visible.
        /// </summary>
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
            return false;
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
    }
}
