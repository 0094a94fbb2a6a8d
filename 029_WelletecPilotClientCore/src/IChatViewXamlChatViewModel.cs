namespace Welletec.Pilot.ClientCore
{
    /// <summary>
    /// Chat state the chat view reads through its data context.
    /// </summary>
    public interface IChatViewXamlChatViewModel
    {
        IChatViewXamlAttachmentsManager AttachmentsManager { get; }
        /// <summary>
        /// Количество непрочитанных сообщений.
        /// </summary>
        int UnreadCount { get; }
        /// <summary>
        /// Признак того, что в чате нет сообщений.
        /// </summary>
        bool IsEmpty { get; }
    }
}
