/*
 * Immutable pairing of a numeric id with a payload; the byte array is kept by reference, not
 * copied.
 */
namespace Welletec.Pilot.Server.Transport
{
    internal class CallbackPacket
    {
        private readonly long _id;
        private readonly byte[] _data;

        public long Id
        {
            get { return _id; }
        }

        public byte[] Data
        {
            get { return _data; }
        }

        public CallbackPacket(long id, byte[] data)
        {
            _id = id;
            _data = data;
        }
    }
}
