using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// Страница результатов поиска сообщений.
    /// </summary>
    public sealed class MessageSearchPage
    {
        /// <summary>
        /// No argument is checked. Passing a negative totalHits builds a failed page, because
        /// IsFailed is derived from it rather than stored separately.
        /// </summary>
        public MessageSearchPage(IReadOnlyList<Guid> messageIds, int totalHits, string nextCursor)
        {
            // The list is kept as given, so the caller's list and the page share the same
            // instance.
            MessageIds = messageIds;
            TotalHits = totalHits;
            NextCursor = nextCursor;
        }

        /// <summary>
        /// Идентификаторы найденных сообщений.
        /// </summary>
        public IReadOnlyList<Guid> MessageIds { get; }

        /// <summary>
        /// Число найденных сообщений. Отрицательное значение означает ошибку.
        /// </summary>
        public int TotalHits { get; }

        /// <summary>
        /// Курсор для перехода на следующую страницу.
        /// </summary>
        public string NextCursor { get; }

        /// <summary>
        /// Признак ошибки (<see cref="TotalHits"/> меньше нуля).
        /// </summary>
        public bool IsFailed => TotalHits < 0;
    }
}
