/*
 * Text message payload: text, attached chat relations, a third-party info string and a read-only
 * flag.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.SDK.Data
{
    public interface ITextMessageData
    {
        string Text { get; }
        List<IChatRelation> Attachments { get; }
        string ThirdPartyInfo { get; }
        bool IsReadOnly { get; }
    }
}
