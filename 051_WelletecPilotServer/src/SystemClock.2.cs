/*
 * Supplies the current UTC time straight from DateTime.UtcNow.
 */
using System;

namespace Welletec.Pilot.Server
{
    public class SystemClock : IClock
    {
        public DateTime UtcNow => DateTime.UtcNow;
    }
}
