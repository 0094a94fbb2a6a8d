/*
 * Links an object Guid by ChatRelationType, optionally to a message; IChatInfo.Relations and
 * ITextMessageData.Attachments hold these.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK.Data
{
    public interface IChatRelation
    {
        Guid ObjectId { get; }
        ChatRelationType Type { get; }
        Guid? MessageId { get; }
        bool IsDeleted { get; }
    }
}
