// Stand-in for BinaryRage.DB (the BinaryRage key-value store, not served by any registry): values
// kept as files named after their key in the store's folder. Byte arrays and strings are stored as
// they are (the only kinds its callers keep); Get of a key never stored throws.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BinaryRage
{
    public static class DB
    {
        public static void Insert<T>(string key, T value, string filelocation)
        {
            Directory.CreateDirectory(filelocation);
            File.WriteAllBytes(PathOf(key, filelocation), ToBytes(value));
        }

        public static T Get<T>(string key, string filelocation)
        {
            var path = PathOf(key, filelocation);
            if (!File.Exists(path))
                throw new KeyNotFoundException($"No value is stored under the key {key}");
            var bytes = File.ReadAllBytes(path);
            if (typeof(T) == typeof(byte[]))
                return (T)(object)bytes;
            if (typeof(T) == typeof(string))
                return (T)(object)Encoding.UTF8.GetString(bytes);
            throw new NotSupportedException($"Values of type {typeof(T)} are not stored");
        }

        private static byte[] ToBytes<T>(T value)
        {
            if (value is byte[] bytes)
                return bytes;
            if (value is string text)
                return Encoding.UTF8.GetBytes(text);
            throw new NotSupportedException($"Values of type {typeof(T)} are not stored");
        }

        private static string PathOf(string key, string filelocation)
        {
            foreach (var c in Path.GetInvalidFileNameChars())
                key = key.Replace(c, '_');
            return Path.Combine(filelocation, key);
        }
    }
}
