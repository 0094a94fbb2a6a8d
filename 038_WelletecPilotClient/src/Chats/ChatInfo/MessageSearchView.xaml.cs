/*
 * Code-behind for the message search control; its constructor only loads the layout defined in the
 * matching XAML.
 */
using System.Windows.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Client.Chats.Chat;

namespace Welletec.Pilot.Client.Chats.ChatInfo
{
    public partial class MessageSearchView : UserControl
    {
        public MessageSearchView()
        {
            InitializeComponent();
        }
    }
}
