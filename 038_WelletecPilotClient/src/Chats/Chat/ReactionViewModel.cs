/*
 * Holds one emoji reaction as built in ChatMessageBase.UpdateReactions: the emoji, how many people
 * chose it, whether the current person did, a tooltip of names and the command that toggles it.
 * All values are fixed at construction.
 */
using System.Windows.Input;

namespace Welletec.Pilot.Client.Chats.Chat
{
    /// <summary>Одна реакция на сообщение.</summary>
    public class ReactionViewModel
    {
        public ReactionViewModel(string emoji, int count, bool isMine, string toolTip, ICommand toggleCommand)
        {
            Emoji = emoji;
            Count = count;
            IsMine = isMine;
            ToolTip = toolTip;
            ToggleCommand = toggleCommand;
        }

        public string Emoji { get; }
        public int Count { get; }
        public bool IsMine { get; }
        public string ToolTip { get; }
        public ICommand ToggleCommand { get; }
    }
}
