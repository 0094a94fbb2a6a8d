/*
 * Text message content with a mutable list of chat-relation attachments, supplied as a
 * DTextMessageData DTO.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Core
{
    public interface INTextMessageData : IProvideDto<DTextMessageData>
    {
        string Text { get; }
        List<DChatRelation> Attachments { get; }
    }
}
