/*
 * Chat view model for an existing chat of a storage object. It differs from ChatViewModel only in
 * its header, which shows the object. chatInfo may be omitted, in which case null is passed to the
 * base class.
 */
using Welletec.Pilot.Client.Chats.Chat;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Dialogs.ChatForObject
{
    internal class StorageObjectChatViewModel : ChatViewModel
    {
        private readonly INObject _source;

        public override bool FocusNewMessageInput => false;

        public StorageObjectChatViewModel(IViewModelContext viewModelContext, INObject source, IBatchMessageLoader messageLoader, INChatInfo chatInfo = null) : base(viewModelContext, messageLoader, chatInfo)
        {
            _source = source;
        }
        /// <summary>
        /// The header is built from the object id, not from the chat info passed in.
        /// </summary>
        protected override ChatHeader CreateHeader(INChatInfo chatInfo)
        {
            return new ObjectChatHeader(_viewModelContext, _source.Id);
        }
    }
}
