/*
 * Code-behind for the object chats view; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.Client.Dialogs.ChatForObject
{
    public partial class ObjectChatsControl : UserControl
    {
        public ObjectChatsControl()
        {
            InitializeComponent();
        }
    }
}
