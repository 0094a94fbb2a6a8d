/*
 * Holds an immutable pairing of a numeric identifier with a byte payload, both set once by the
 * constructor.
 */
namespace Welletec.Pilot.Server.Transport
{
    class CallbackPacket
    {
        private readonly long _id;
        private readonly byte[] _data;

        public long Id { get { return _id; } }

        public byte[] Data { get { return _data; } }

        public CallbackPacket(long id, byte[] data)
        {
            _id = id;
            _data = data;
        }
    }
}
