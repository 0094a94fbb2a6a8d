using System.Threading;

namespace Welletec.Pilot.Common.Utils
{
    public static class InterlockedEx
    {
        /// <summary>
        /// Atomically raises location to value when value is greater, so concurrent writers can
        /// only move it forward. previous is the value seen just before; false means nothing was
        /// written because location was already at least value.
        /// </summary>
        public static bool TryUpdateIfGreater(ref long location, long value, out long previous)
        {
            previous = Volatile.Read(ref location);
            while (value > previous)
            {
                var seen = Interlocked.CompareExchange(ref location, value, previous);
                if (seen == previous)
                    return true;
                previous = seen;
            }

            return false;
        }
    }
}
