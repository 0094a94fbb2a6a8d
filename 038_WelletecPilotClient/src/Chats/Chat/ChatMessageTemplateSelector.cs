/*
 * Picks the row template for a chat message from its type. For messages written by users, the
 * choice also depends on whether the chat is personal or a group.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Chats.Chat
{
    internal class ChatMessageTemplateSelector : DataTemplateSelector
    {
        public DataTemplate PersonalMessageTemplate { get; set; }
        public DataTemplate GroupMessageTemplate { get; set; }
        public DataTemplate SystemMessageTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var chatItem = (ChatMessage)item;

            if (chatItem == null)
                return null;

            // Text, new-message blocks, forwarded objects and detached objects use the personal
            // template in a personal chat and the group template otherwise. Joins, leaves,
            // attached objects and date changes use the system template. Any other type gets null.
            switch (chatItem.Type)
            {
                case MessageType.Text:
                    return chatItem.ChatViewModel.GetChatKind() == ChatKind.Personal ? PersonalMessageTemplate : GroupMessageTemplate;
                case MessageType.UserJoined:
                    return SystemMessageTemplate;
                case MessageType.UserLeft:
                    return SystemMessageTemplate;
                case MessageType.ObjectAttached:
                    return SystemMessageTemplate;
                case MessageType.NewMessagesBlock:
                case MessageType.ForwardedObjects:
                    return chatItem.ChatViewModel.GetChatKind() == ChatKind.Personal ? PersonalMessageTemplate : GroupMessageTemplate;
                case MessageType.ObjectDetached:
                    // This is the same personal-or-group choice as above, with the test written
                    // the other way round.
                    if (chatItem.ChatViewModel.GetChatKind() != ChatKind.Personal)
                        return GroupMessageTemplate;
                    return PersonalMessageTemplate;
                case MessageType.DateChanged:
                    return SystemMessageTemplate;
                default:
                    return null;
            }
        }
    }
}
