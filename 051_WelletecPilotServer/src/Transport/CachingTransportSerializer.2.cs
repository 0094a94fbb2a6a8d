/*
 * Converts objects to transport bytes, raw or GZip-compressed, and remembers the result only for
 * DMetadata instances. Both public methods go through SerializeCore with their own
 * ConditionalWeakTable, keyed by object reference, so each live metadata instance is serialized at
 * most once per format.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server.Transport
{
    internal static class CachingTransportSerializer
    {
        private static readonly ConditionalWeakTable<object, byte[]> ProtoCache = new ConditionalWeakTable<object, byte[]>();
        private static readonly ConditionalWeakTable<object, byte[]> GZipCache = new ConditionalWeakTable<object,byte[]>();

        public static byte[] SerializeProto(object obj)
        {
            return SerializeCore(obj, ProtoCache, ProtoSerializer);
        }

        public static byte[] SerializeGZip(object obj)
        {
            return SerializeCore(obj, GZipCache, GZipSerializer);
        }

        private static byte[] SerializeCore(object obj, ConditionalWeakTable<object, byte[]> cache, Func<object, byte[]> serializer)
        {
            if (!IsCachingEnabled(obj))
                return serializer(obj);

            // The lock makes lookup and insert one step, since ConditionalWeakTable.Add throws if
            // two threads race to add the same object.
            lock (cache)
            {
                // A hit returns the same array to every caller and ignores later changes to the
                // object, so treat both as read-only.
                if (cache.TryGetValue(obj, out var result))
                    return result;

                result = serializer(obj);
                cache.Add(obj, result);
                return result;
            }
        }

        private static byte[] GZipSerializer(object obj)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress))
                {
                    TransportSerializer.Serialize(gZipStream, obj);
                }
                // The GZip stream must be disposed first so its final block is written; ToArray
                // still works on the closed MemoryStream.
                return memoryStream.ToArray();
            }
        }

        private static byte[] ProtoSerializer(object obj)
        {
            using (var memoryStream = new MemoryStream())
            {
                TransportSerializer.Serialize(memoryStream, obj);
                return memoryStream.ToArray();
            }
        }

        private static bool IsCachingEnabled(object obj)
        {
            return obj is DMetadata;
        }
    }
}
