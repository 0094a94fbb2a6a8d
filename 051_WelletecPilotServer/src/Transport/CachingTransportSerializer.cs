using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server.Transport
{
    /// <summary>
    /// Сериализует и кеширует объекты.
    /// Для кеширования используется слабая ссылка на объект, то есть объект, на который нет сильных ссылок,
    /// уничтожается GC и кеш для него пропадает.
    /// </summary>
    static class CachingTransportSerializer
    {
        /// <summary>
        /// Сериализует объект в массив байт, без сжатия.
        /// Все объекты с типом DMetadata кешируется.
        /// </summary>
        public static byte[] SerializeProto(object obj)
        {
            return SerializeCore(obj, ProtoCache, ProtoSerializer);
        }

        /// <summary>
        /// Сериализует объект в массив байт, используя GZip упаковку.
        /// Все объекты с типом DMetadata кешируется.
        /// </summary>
        public static byte[] SerializeGZip(object obj)
        {
            return SerializeCore(obj, GZipCache, GZipSerializer);
        }

        /// <summary>
        /// Only DMetadata is cached, keyed by object identity. A cached instance changed after its
        /// first serialization keeps returning the old bytes.
        /// </summary>
        private static byte[] SerializeCore(object obj, ConditionalWeakTable<object, byte[]> cache, Func<object, byte[]> serializer)
        {
            if (!IsCachingEnabled(obj))
                return serializer(obj);

            // The lock also covers serialization, so Add cannot meet a key inserted by another
            // thread after TryGetValue.
            lock (cache)
            {
                byte[] data;
                if (cache.TryGetValue(obj, out data))
                    return data;

                data = serializer(obj);
                // Every caller gets the same array, so none may modify it.
                cache.Add(obj, data);
                return data;
            }
        }

        private static byte[] GZipSerializer(object obj)
        {
            using (var mem = new MemoryStream())
            {
                // The GZip stream must be disposed before ToArray, or its final block and footer
                // are missing from the buffer.
                using (var gzip = new GZipStream(mem, CompressionMode.Compress))
                {
                    TransportSerializer.Serialize(gzip, obj);
                }
                return mem.ToArray();
            }
        }

        private static byte[] ProtoSerializer(object obj)
        {
            using (var mem = new MemoryStream())
            {
                TransportSerializer.Serialize(mem, obj);
                return mem.ToArray();
            }
        }

        private static bool IsCachingEnabled(object obj)
        {
            return obj is DMetadata;
        }

        /// <summary>
        /// One table per format, because the same object yields different bytes in each.
        /// </summary>
        private static readonly ConditionalWeakTable<object, byte[]> ProtoCache = new ConditionalWeakTable<object, byte[]>();
        private static readonly ConditionalWeakTable<object, byte[]> GZipCache = new ConditionalWeakTable<object, byte[]>();
    }
}
