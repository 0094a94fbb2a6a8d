/*
 * Exception whose message comes with the Guid of the affected object.
 */
using System;

namespace Welletec.Pilot.Common
{
    public class ActivityException : Exception
    {
        public ActivityException(string message, Guid objId) : base(message)
        {
            ObjectId = objId;
        }

        public Guid ObjectId { get; }
    }
}
