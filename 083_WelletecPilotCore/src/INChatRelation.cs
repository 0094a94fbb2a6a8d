/*
 * Object link of relation or attach type, optionally tied to a message, with an attach time and a
 * deleted flag.
 */
using System;

namespace Welletec.Pilot.Core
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
