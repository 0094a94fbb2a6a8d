/*
 * Wraps a fixed byte array as call data. GetBytes returns that same array, and GetStream opens a
 * new MemoryStream over it on every call, so each reader starts at position zero.
 */
using System;
using System.IO;

namespace Welletec.Pilot.Transport
{
    public class ByteCallData : ICallData
    {
        private readonly byte[] _data;

        public ByteCallData(byte[] data)
        {
            _data = data;
        }

        public Stream GetStream()
        {
            return new MemoryStream(_data);
        }

        public byte[] GetBytes()
        {
            return _data;
        }

        public static readonly ICallData Empty = new ByteCallData(Array.Empty<byte>());
    }
}
