/*
 * Holds a Context together with a CallbackPacket as one struct value that is copied wherever it is
 * passed.
 */
namespace Welletec.Pilot.Server.Transport
{
    struct ResponseInfo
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
