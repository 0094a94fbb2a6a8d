/*
 * Declares an awaitable callback type that takes two long bounds.
 */
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal delegate Task CatchUpProcessorDelegate(long fromExclusive, long toInclusive);
}
