/*
 * Declares an async handler for the values after fromExclusive up to and including toInclusive.
 */
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal delegate Task CatchUpProcessorHandler(long fromExclusive, long toInclusive);
}
