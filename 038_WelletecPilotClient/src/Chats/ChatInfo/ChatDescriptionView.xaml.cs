/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.Client.Chats.ChatInfo
{
    public partial class ChatDescriptionView : UserControl
    {
        public ChatDescriptionView()
        {
            InitializeComponent();
        }
    }
}
