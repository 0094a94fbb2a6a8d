/*
 * Text message body with its attached chat relations, backed by DTextMessageData.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public interface INTextMessageData : IProvideDto<DTextMessageData>
    {
        string Text { get; }

        List<DChatRelation> Attachments { get; }
    }
}
