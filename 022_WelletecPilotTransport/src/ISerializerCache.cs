/*
 * Declares one method that returns bytes for an object, given a delegate that can produce those
 * bytes.
 */
using System;

namespace Welletec.Pilot.Transport
{
    public interface ISerializerCache
    {
        byte[] GetOrCreate(object obj, Func<object, byte[]> create);
    }
}
