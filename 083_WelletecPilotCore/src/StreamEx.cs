/*
 * Copies a stream to another while feeding every copied chunk into a hash algorithm, and lets a
 * progress callback cancel midway. The two methods differ only in how the finished hash is
 * returned.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public static class StreamEx
    {
        public static string CopyToAndHash(this Stream stream, Stream destination, HashAlgorithm hashAlgorithm, int bufferSize = 32768,
            Func<long, bool> token = null)
        {
            byte[] buffer = new byte[bufferSize];
            int readCount;
            int allCount = 0;
            // The callback first sees 0 before any read; its result is ignored here, so cancelling
            // takes effect only after a chunk.
            if (token != null)
                token(allCount);

            while ((readCount = stream.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, readCount);
                // Each chunk is written and then hashed, so the hash covers exactly the bytes
                // written.
                hashAlgorithm.TransformBlock(buffer, 0, readCount, null, 0);
                allCount += readCount;
                // True from the callback stops at once: the hash stays unfinished, the destination
                // keeps the partial data and an empty string comes back.
                if (token != null && token(allCount))
                    return string.Empty;
            }

            // A zero-length final block completes the hash so that Hash can be read.
            hashAlgorithm.TransformFinalBlock(buffer, 0, 0);
            return BitConverter.ToString(hashAlgorithm.Hash).Replace("-", string.Empty).ToLower();
        }

        public static Md5 CopyToAndHashNew(this Stream stream, Stream destination, HashAlgorithm hashAlgorithm, int bufferSize = 32768,
            Func<long, bool> token = null)
        {
            byte[] buffer = new byte[bufferSize];
            int readCount;
            int allCount = 0;
            if (token != null)
                token(allCount);

            while ((readCount = stream.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, readCount);
                hashAlgorithm.TransformBlock(buffer, 0, readCount, null, 0);
                allCount += readCount;
                if (token != null && token(allCount))
                    return default(Md5);
            }

            // Completes the hash; with MD5, passing the result to ToOldMd5String gives the same
            // string CopyToAndHash returns for the same input.
            hashAlgorithm.TransformFinalBlock(buffer, 0, 0);

            // Needs a hash of at least 16 bytes: the first eight become Part1, the next eight
            // Part2.
            return new Md5
            {
                Part1 = BitConverter.ToInt64(hashAlgorithm.Hash, 0),
                Part2 = BitConverter.ToInt64(hashAlgorithm.Hash, 8)
            };
        }
    }
}
