using System;
using System.IO;
using System.Security.Cryptography;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common.Utils
{
    public static class StreamHashExtensions
    {
        /// <summary>
        /// Hashes the stream from its current position to its end, reading bufferSize bytes at a
        /// time; the stream is left at its end. Part1 takes hash bytes 0-7 and Part2 bytes 8-15,
        /// in machine byte order, as everywhere else an Md5 is built.
        /// </summary>
        public static Md5 ComputeMd5(this Stream stream, int bufferSize)
        {
            if (bufferSize <= 0)
                throw new ArgumentOutOfRangeException(nameof(bufferSize));

            using (var md5 = MD5.Create())
            {
                var buffer = new byte[bufferSize];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    md5.TransformBlock(buffer, 0, read, null, 0);
                md5.TransformFinalBlock(buffer, 0, 0);

                return new Md5
                {
                    Part1 = BitConverter.ToInt64(md5.Hash, 0),
                    Part2 = BitConverter.ToInt64(md5.Hash, 8)
                };
            }
        }
    }
}
