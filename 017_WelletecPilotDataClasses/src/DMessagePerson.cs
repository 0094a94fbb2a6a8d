/*
 * Carries a message Guid, a person id, and separately settable sent and read flags.
 */
using System;

namespace Welletec.Pilot.DataClasses
{
    public class DMessagePerson
    {
        public Guid MessageId { get; set; }
        public int PersonId { get; set; }
        public bool IsSent { get; set; }
        public bool IsRead { get; set; }
    }
}
