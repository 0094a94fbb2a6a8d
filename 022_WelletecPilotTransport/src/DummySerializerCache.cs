/*
 * Fulfils the serializer cache contract without storing anything, so every lookup reruns the
 * factory.
 */
namespace Welletec.Pilot.Transport
{
    internal class DummySerializerCache : ISerializerCache
    {
        public byte[] GetOrCreate(object obj, System.Func<object, byte[]> create)
        {
            return create(obj);
        }
    }
}
