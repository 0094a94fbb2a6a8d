/*
 * Copies one stream into another while hashing the copied bytes in the same pass, or hashes a
 * stream alone with MD5. Both copy methods write each chunk, feed it to the caller's hash and pass
 * the running byte count to the optional callback. A callback returning true ends the copy early
 * with an empty result.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public static class StreamExtensions
    {
        public static string CopyToAndHash(this Stream stream, Stream destination, HashAlgorithm hashAlgorithm, int bufferSize = 32 * 1024, Func<long, bool> token = null)
        {
            var buffer = new byte[bufferSize];
            var totalBytesRead = 0;
            // Reports zero before any read; this return value is ignored.
            token?.Invoke(totalBytesRead);
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
                hashAlgorithm.TransformBlock(buffer, 0, read, null, 0);
                totalBytesRead += read;
                // Returning here skips TransformFinalBlock, so the hash is left unfinished.
                if (token?.Invoke(totalBytesRead) == true)
                    return string.Empty;
            }
            // An empty final block completes the digest over everything already passed to
            // TransformBlock.
            hashAlgorithm.TransformFinalBlock(buffer, 0, 0);
            var hash = hashAlgorithm.Hash;
            // Bytes 0xAB, 0x01 become "AB-01", then "ab01".
            return BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
        }

        public static Md5 CopyToAndHashNew(this Stream stream, Stream destination, HashAlgorithm hashAlgorithm, int bufferSize = 32 * 1024, Func<long, bool> token = null)
        {
            var buffer = new byte[bufferSize];
            var totalBytesRead = 0;
            token?.Invoke(totalBytesRead);
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
                hashAlgorithm.TransformBlock(buffer, 0, read, null, 0);
                totalBytesRead += read;
                if (token?.Invoke(totalBytesRead) == true)
                    return new Md5();
            }
            hashAlgorithm.TransformFinalBlock(buffer, 0, 0);
            // Digest bytes 0–7 and 8–15 are read in the machine's byte order.
            return new Md5
            {
                Part1 = BitConverter.ToInt64(hashAlgorithm.Hash, 0),
                Part2 = BitConverter.ToInt64(hashAlgorithm.Hash, 8)
            };
        }

        public static Md5 ComputeMd5(this Stream stream)
        {
            // Seekable streams are hashed from the start, others from their current position.
            if (stream.CanSeek)
                stream.Position = 0;

            using (var md5 = new MD5CryptoServiceProvider())
            {
                var hash = md5.ComputeHash(stream);
                return new Md5
                {
                    Part1 = BitConverter.ToInt64(hash, 0),
                    Part2 = BitConverter.ToInt64(hash, 8)
                };
            }
        }
    }
}
