namespace Welletec.Pilot.Client.Chats.ChatInfo
{
    /// <summary>
    /// One external link in the chat's links tab.
    /// </summary>
    public class ChatUrlItemViewModel
    {
        public ChatUrlItemViewModel(string url)
        {
            Url = url;
        }

        public string Url { get; }
    }
}
