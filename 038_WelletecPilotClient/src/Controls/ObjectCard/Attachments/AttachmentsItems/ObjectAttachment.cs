/*
 * Models an attached repository object, adding its user states and element book links to the base
 * attachment values. The repository comes from the view model context, and the object's type
 * drives its icon and type description.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore.ObjectCard.ElementBook;
using Welletec.Pilot.ClientCore.ObjectCard.UserState;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments.AttachmentsItems
{
    internal class ObjectAttachment : AttachmentBase
    {
        private readonly ObservableCollection<UserStateItem> _userStates;
        private ObservableCollection<ElementBookLinkItem> _elementBookLinks;

        public ObjectAttachment(IObject item, IAttachmentsManager attachmentsManager, IViewModelContext viewModelContext, IDialogService dialogService)
            : base(item, attachmentsManager, viewModelContext.Context.GetRepository(), dialogService)
        {
            // These collections are built after the base constructor has already run Update, so
            // they exist only once this constructor body finishes; user state items use the
            // current metadata version.
            _elementBookLinks = new ObservableCollection<ElementBookLinkItem>();
            _userStates = new ObservableCollection<UserStateItem>(
                UtilsUserStateItem.CreateUserStateItems(StorageItem.UserObjectStates, null, _repository.GetMetadataVersion(), true));
            // ElementBookUtils fills the existing ElementBookLinks collection in place for this
            // object, using the connection listener and UI thread dispatcher from the context.
            new ElementBookUtils(_repository, viewModelContext.ConnectionListener, viewModelContext.DialogService.UiThreadDispatcher)
                .CreateElementBookLinks(StorageItem, null, this, ElementBookLinks, true);
        }

        protected override ImageSource GetIcon()
        {
            // An object without a type gets no icon; type id 1 is mapped to the fixed smart folder
            // icon, and every other type is converted using the current metadata version.
            if (StorageItem.Type == null)
                return null;
            if (StorageItem.Type.Id == 1)
                return TypeIconConverter.SmartFolderIcon;
            return TypeIconConverter.Convert(StorageItem.Type, _repository.GetMetadataVersion());
        }

        protected override string GetTypeDescription()
        {
            if (StorageItem.Type == null)
                return null;
            return StorageItem.Type.Title;
        }

        public override void ShowProperties()
        {
            _dialogService.ShowObjectPropertiesDialog(StorageItem, true);
        }

        public ObservableCollection<UserStateItem> UserStates
        {
            get { return _userStates; }
        }

        public ObservableCollection<ElementBookLinkItem> ElementBookLinks
        {
            get { return _elementBookLinks; }
            set
            {
                _elementBookLinks = value;
                NotifyOfPropertyChange(nameof(ElementBookLinks));
            }
        }
    }
}
