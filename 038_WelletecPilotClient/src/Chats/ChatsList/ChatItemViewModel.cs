using System;
using System.Windows.Media;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Chats.ChatsList
{
    /// <summary>
    /// One chat in the chats list: its title, icon, unread counter and whether it may be left.
    /// </summary>
    public class ChatItemViewModel : PropertyChangedBase
    {
        private INChatInfo _chatInfo;

        public ChatItemViewModel(INChatInfo chatInfo)
        {
            _chatInfo = chatInfo;
        }

        public INChatInfo ChatInfo
        {
            get => _chatInfo;
            set
            {
                _chatInfo = value;
                NotifyOfAllPropertiesChanged();
            }
        }

        public Guid Id => _chatInfo.Chat.Id;

        public string Title => _chatInfo.Chat.Name;

        public ImageSource Icon => _chatInfo.Chat.Type == ChatKind.Personal ? Icons.Instance.PersonalChatIcon : Icons.Instance.GroupChatIcon;

        public int UnreadCount => _chatInfo.UnreadMessagesNumber;

        public bool HasUnread => UnreadCount > 0;

        public DateTime LastMessageDate => _chatInfo.LastMessage?.ServerDate ?? _chatInfo.LastMessage?.LocalDate ?? _chatInfo.Chat.CreationDateUtc;

        /// <summary>
        /// A personal chat cannot be left.
        /// </summary>
        public bool CanLeaveChat => _chatInfo.Chat.Type != ChatKind.Personal;
    }
}
