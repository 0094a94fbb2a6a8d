/*
 * Bundles a Context with a CallbackPacket so the two move together as a single value.
 */
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server.Transport
{
    internal struct ResponseInfo
    {
        public Context Context;
        public CallbackPacket Packet;

        public ResponseInfo(Context context, CallbackPacket packet)
        {
            Context = context;
            Packet = packet;
        }
    }
}
