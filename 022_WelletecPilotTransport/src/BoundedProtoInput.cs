/*
 * Reads a payload of a given type from a byte array after checking the array against a
 * caller-supplied size cap. The read itself is done by RpcInputReader with a limits object built
 * on each call.
 */
using Newtonsoft.Json;
using ProtoBuf;
using ProtoBuf.Meta;
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.IO.Compression;

namespace Welletec.Pilot.Transport
{
    public static class BoundedProtoInput
    {
        public static T Deserialize<T>(byte[] data, int maxBytes, int maxDepth) =>
            (T)Deserialize(data, typeof(T), maxBytes, maxDepth);

        /// <summary>
        /// Null data throws, and maxBytes below 1 throws. Data longer than maxBytes throws
        /// InputLimitExceededException before any parsing.
        /// </summary>
        public static object Deserialize(byte[] data, Type type, int maxBytes, int maxDepth)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            if (maxBytes < 1)
                throw new ArgumentOutOfRangeException(nameof(maxBytes));
            if (data.Length > maxBytes)
                throw new InputLimitExceededException();

            // Only the depth comes from the caller; the other limits equal the RpcInputLimits
            // default constants, and a depth outside 1..64 makes the constructor throw.
            return RpcInputReader.For(new RpcInputLimits(
                maxRequestBytes: 134217728,
                maxHeaderBytes: 4096,
                maxDepth: maxDepth,
                maxUrlLength: 16384,
                maxParameters: 64,
                maxNameLength: 256,
                maxParameterBytes: 8388608)).ReadPayload(data, type);
        }
    }
}
