/*
 * Wraps another IFileArchiveApi, forwards every call to it, and times each upload to adapt
 * ChunkSize. PutFileChunk times the inner upload and turns it into a bytes-per-second rate. That
 * rate is clamped to 32 KB to 1 MB and adopted when it differs from the current size by more than
 * the influence factor percentage. Other calls pass straight through untimed.
 */
using System;
using System.Diagnostics;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    internal class ChunkSizePredictor : IFileArchiveApi
    {
        private const int DEFAULT_CHUNK_SIZE = 32768; //32 kb
        private const int DEFAULT_INFLUENCE_FACTOR = 30; //30%
        public const int MIN_CHUNK_SIZE = 32768; //32 kb
        public const int MAX_CHUNK_SIZE = 1048576; //1 mb

        private readonly IFileArchiveApi _fileArchiveApi;
        private readonly Stopwatch _sw;
        /// <summary>
        /// Percentage band around 100 that a new estimate must leave before it replaces ChunkSize.
        /// </summary>
        private readonly int _influenceFactor;

        public int ChunkSize { get; private set; }

        public ChunkSizePredictor(IFileArchiveApi fileArchiveApi,
            int chunkSize = DEFAULT_CHUNK_SIZE, int influenceFactor = DEFAULT_INFLUENCE_FACTOR)
        {
            ChunkSize = chunkSize;
            _sw = new Stopwatch();
            _fileArchiveApi = fileArchiveApi;
            _influenceFactor = influenceFactor;
        }

        public byte[] GetFileChunk(string databaseName, Guid id, long pos, int count)
        {
            return _fileArchiveApi.GetFileChunk(databaseName, id, pos, count);
        }

        public void PutFileChunk(string databaseName, Guid id, byte[] buffer, long pos)
        {
            _sw.Start();
            _fileArchiveApi.PutFileChunk(databaseName, id, buffer, pos);
            _sw.Stop();

            var expectedChunkSize = 0;

            // Skips uploads that finished within 0 ms, which would divide by zero, and empty
            // buffers.
            if (_sw.ElapsedMilliseconds > 0 && buffer.Length > 0)
            {
                // For example, 65536 bytes in 500 ms gives 131072 bytes per second, which is
                // within range and becomes the expected size.
                expectedChunkSize = MathExtension.ToChunk(buffer.Length * 1000L / _sw.ElapsedMilliseconds);
            }

            // Reset so the next upload is timed alone, because Start would otherwise add to the
            // old total.
            _sw.Reset();

            if (expectedChunkSize > 0)
            {
                // With ChunkSize 32768 and expected 131072 this gives 400, and |100-400| = 300 >
                // 30, so the size is adopted.
                var percentage = MathExtension.Percentage(ChunkSize, expectedChunkSize);

                if (MathExtension.IsOnFactor(percentage, _influenceFactor))
                {
                    ChunkSize = expectedChunkSize;
                }
            }
        }

        public long GetFilePosition(string databaseName, Guid id)
        {
            return _fileArchiveApi.GetFilePosition(databaseName, id);
        }

        public void PutFileInArchive(string databaseName, DFileBody fileBody)
        {
            _fileArchiveApi.PutFileInArchive(databaseName, fileBody);
        }

        private static class MathExtension
        {
            public static long Percentage(long total, long complete)
            {
                // Integer division truncates, so 49999/100000 gives 49.
                return 100 * complete / total;
            }

            public static int ToChunk(long l)
            {
                if (l > MAX_CHUNK_SIZE)
                {
                    return MAX_CHUNK_SIZE;
                }
                if (l < MIN_CHUNK_SIZE)
                {
                    return MIN_CHUNK_SIZE;
                }
                return Convert.ToInt32(l);
            }

            public static bool IsOnFactor(long percentage, int factor)
            {
                // Strictly greater, so 130 with factor 30 keeps the current size.
                return Math.Abs(100 - percentage) > factor;
            }
        }
    }
}
