/*
 * Chat view model that exposes commands for reply, cancelling a reply or an action, copy, edit and
 * typing, reports the chat kind, and handles message reactions, including a list of recent ones.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Chats.Chat
{
    public interface IChatViewModel
    {
        ICommand ReplyMessageCommand { get; }
        ICommand CancelReplyMessageCommand { get; }
        ICommand CancelActionCommand { get; }
        ICommand CopyMessageCommand { get; }
        ICommand EditMessageCommand { get; }
        ICommand TypingCommand { get; }
        ChatKind GetChatKind();

        /// <summary>
        ///     Ставит указанный эмодзи на сообщение или снимает, если оно уже стоит.
        /// </summary>
        void ToggleReaction(ChatMessage message, string emoji);

        /// <summary>
        /// Unlike ToggleReaction, this takes only the message, with no emoji argument.
        /// </summary>
        void PickReaction(ChatMessage message);

        /// <summary>Журнал недавних.</summary>
        IReadOnlyList<string> RecentReactions { get; }
    }
}
