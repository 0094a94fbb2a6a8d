namespace Welletec.Pilot.ClientCore
{
    /// <summary>
    /// Lets the chat view see whether attachment UI is currently open.
    /// </summary>
    public interface IChatViewXamlAttachmentsManager
    {
        /// <summary>
        /// Признак того, что открыто контекстное меню добавления вложений.
        /// </summary>
        bool IsAttachMenuOpen { get; }
        /// <summary>
        /// Признак того, что открыт диалог выбора файлов.
        /// </summary>
        bool IsAttachDialogOpen { get; }
    }
}
