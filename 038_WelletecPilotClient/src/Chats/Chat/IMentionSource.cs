using System.Collections.Generic;

namespace Welletec.Pilot.Client.Chats.Chat
{
    /// <summary>
    /// Кандидат для autocomplete упоминания.
    /// </summary>
    public interface IMentionCandidate
    {
        /// <summary>
        /// Id is an int here, unlike the Guid ids of documents.
        /// </summary>
        int Id { get; }
        string Login { get; }
        string DisplayName { get; }
        /// <summary>
        /// True when the candidate is already a chat member.
        /// </summary>
        bool IsInChat { get; }
    }

    /// <summary>
    /// Источник кандидатов на упоминание.
    /// </summary>
    public interface IMentionSource
    {
        /// <summary>
        /// Returns candidates matching the typed text.
        /// </summary>
        IReadOnlyList<IMentionCandidate> Search(string query);
    }
}
