/*
 * Exposes a chat to reports as a read-only view over an INChatInfo, reading each value from its
 * Chat on every access. Only the creator goes through the report context, and it is kept after the
 * first non-null lookup; Type gives the enum's integer value.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Pilot.Reports
{
    public class RChatInfo : IWithId
    {
        private readonly INChatInfo _chatInfo;
        private readonly IReportContext _context;
        private RPerson _creator;

        public RChatInfo(INChatInfo chatInfo, IReportContext context)
        {
            _chatInfo = chatInfo ?? throw new ArgumentNullException(nameof(chatInfo));
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public Guid Id => _chatInfo.Chat.Id;

        public string Name => _chatInfo.Chat.Name;

        public string Description => _chatInfo.Chat.Description;

        public int CreatorId => _chatInfo.Chat.CreatorId;

        /// <summary>
        /// A null result from GetPerson isn't stored, so the lookup repeats on the next access.
        /// </summary>
        public RPerson Creator => _creator ?? (_creator = _context.GetPerson(_chatInfo.Chat.CreatorId));

        public int Type => (int) _chatInfo.Chat.Type;

        public Guid? LastMessageId => _chatInfo.Chat.LastMessageId;

        public DateTime CreationDateUtc => _chatInfo.Chat.CreationDateUtc;
    }
}
