/*
 * Exception that carries the forbidden object's id and puts it in the message.
 */
using System;

namespace Welletec.Pilot.DataModifier.Numerators
{
    public class ForbiddenObjectException: Exception
    {
        public Guid ObjectId { get; }

        public ForbiddenObjectException(Guid objectId): base($"Object {objectId} is forbidden")
        {
            ObjectId = objectId;
        }
    }
}
