/*
 * Chat link to an object, with relation kind, optional message id, attach time and deleted flag.
 */
using System;

namespace Welletec.Pilot.DataClasses
{
    public interface INChatRelation : IProvideDto<DChatRelation>
    {
        Guid ObjectId { get; }
        ChatRelationType Type { get; }
        Guid? MessageId { get; }
        DateTime AttachedTime { get; }
        bool IsDeleted { get; }
    }
}
