/*
 * Wraps an INMessage for reports, reading its fields on demand and resolving the creator through
 * the report context once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Pilot.Reports
{
    public class RChatMessage : IWithId
    {
        private readonly INMessage _message;
        private readonly IReportContext _context;
        private RPerson _creator;

        public RChatMessage(INMessage message, IReportContext context)
        {
            _message = message ?? throw new ArgumentNullException(nameof(message));
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public Guid Id => _message.Id;

        public int CreatorId => _message.CreatorId;

        public RPerson Creator => _creator ?? (_creator = _context.GetPerson(_message.CreatorId));

        public int Type => (int) _message.Type;

        /// <summary>
        /// Unlike the UTC dates elsewhere, the message's server date is converted to local time
        /// here.
        /// </summary>
        public DateTime Date => _message.ServerDate.Value.ToLocalTime();

        public string Text => _message.GetMessageData<DTextMessageData>().Text;

        /// <summary>
        /// Not cached: each read builds new wrappers, so their creator lookups start empty again.
        /// </summary>
        public IEnumerable<RChatMessage> RelatedMessages => _message.RelatedMessages.Select(x => new RChatMessage(x, _context));
    }
}
