/*
 * Chat view for a task that shows no header, because CreateHeader returns null, and does not
 * request focus for the new-message input.
 */
using Welletec.Pilot.Client.Chats.Chat;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.TasksNext.Messages
{
    class NextTaskChatViewModel : ChatViewModel
    {
        public override bool FocusNewMessageInput => false;

        public NextTaskChatViewModel(IViewModelContext viewModelContext, IBatchMessageLoader messageLoader, INChatInfo chatInfo = null)
            : base(viewModelContext, messageLoader, chatInfo)
        {
            
        }

        protected override ChatHeader CreateHeader(INChatInfo chatInfo)
        {
            return null;
        }
    }
}
