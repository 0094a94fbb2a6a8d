using System.Windows.Controls;

namespace Welletec.Pilot.Client.Chats.ChatInfo
{
    public partial class ChatUrlsView : UserControl
    {
        /// <summary>
        /// Content comes from the DataContext set by whoever creates this view.
        /// </summary>
        public ChatUrlsView()
        {
            InitializeComponent();
        }
    }
}
