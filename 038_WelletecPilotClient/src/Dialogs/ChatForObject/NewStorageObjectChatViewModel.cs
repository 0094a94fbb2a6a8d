/*
 * Variant of the new-object chat view model for storage objects. It always uses the ObjectRelated
 * kind and a caller-supplied message loader. Its header is an ObjectChatHeader built from the
 * object id.
 */
using Welletec.Pilot.Client.Chats.Chat;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Dialogs.ChatForObject
{
    internal class NewStorageObjectChatViewModel : NewObjectChatViewModel
    {
        /// <summary>
        /// Kept here because the base class stores its own copy privately, and CreateHeader needs
        /// the object id.
        /// </summary>
        private readonly INObject _source;
        public override bool FocusNewMessageInput => false;

        public NewStorageObjectChatViewModel(IViewModelContext viewModelContext, INObject source, IChatCreateInteraction chatCreateInteraction,
            IBatchMessageLoader messageLoader) : base(viewModelContext, source, chatCreateInteraction, messageLoader, ChatKind.ObjectRelated)
        {
            _source = source;
        }

        protected override ChatHeader CreateHeader(INChatInfo chatInfo)
        {
            return new ObjectChatHeader(_viewModelContext, _source.Id);
        }
    }
}
