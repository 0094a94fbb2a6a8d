/*
 * Plain, unserialized record pairing a message id and a person id with sent and read flags.
 */
using System;

namespace Welletec.Pilot.Core
{
    public class DMessagePerson
    {
        public Guid MessageId { get; set; }

        public int PersonId { get; set; }

        public bool IsSent { get; set; }

        public bool IsRead { get; set; }
    }
}
