using System;
using System.Windows;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// A chats view the client builds for an add-in, with the interaction that changes its members.
    /// </summary>
    public class ChatControl
    {
        public ChatControl(FrameworkElement view, IChatControlsInteraction interaction)
        {
            View = view;
            Interaction = interaction;
        }

        public FrameworkElement View { get; }
        public IChatControlsInteraction Interaction { get; }
    }
}
