/*
 * Immutable set of limits for incoming RPC requests, plus a process-wide default that can be
 * replaced atomically. The constructor rejects values out of range and clamps the parameter byte
 * limit to the request limit. OpenHttpBody checks the declared length and encoding, then wraps the
 * body stream so the byte caps apply on read.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;

namespace Welletec.Pilot.Transport
{
    public sealed class RpcInputLimits
    {
        public const int DefaultRequestBytes = 134217728;
        public const int DefaultParameterBytes = 8388608;
        public const int DefaultHeaderBytes = 4096;
        public const int DefaultDepth = 64;
        public const int DefaultUrlLength = 16384;
        public const int DefaultParameterCount = 64;
        public const int DefaultNameLength = 256;
        public const int MaxSupportedDepth = 64;

        public static RpcInputLimits Default => Volatile.Read(ref _default);

        /// <summary>
        /// Interlocked.Exchange publishes the new object to all threads; since the object is
        /// immutable, readers of Default see either the old instance or the new one. Null throws.
        /// </summary>
        public static void ConfigureDefault(RpcInputLimits limits) =>
            Interlocked.Exchange(ref _default, limits ?? throw new ArgumentNullException(nameof(limits)));

        public int MaxRequestBytes { get; }
        public int MaxParameterBytes { get; }
        public int MaxHeaderBytes { get; }
        public int MaxDepth { get; }
        public int MaxUrlLength { get; }
        public int MaxParameters { get; }
        public int MaxNameLength { get; }

        public RpcInputLimits(
            int maxRequestBytes = DefaultRequestBytes,
            int maxHeaderBytes = DefaultHeaderBytes,
            int maxDepth = DefaultDepth,
            int maxUrlLength = DefaultUrlLength,
            int maxParameters = DefaultParameterCount,
            int maxNameLength = DefaultNameLength,
            int maxParameterBytes = DefaultParameterBytes)
        {
            // Every invalid value reports maxRequestBytes as the parameter name. Depth must lie in
            // 1..64, and the header limit may not exceed the request limit.
            if (maxRequestBytes < 1 || maxHeaderBytes < 1 || maxHeaderBytes > maxRequestBytes ||
                maxDepth < 1 || maxDepth > MaxSupportedDepth || maxUrlLength < 1 ||
                maxParameters < 1 || maxNameLength < 1 || maxParameterBytes < 1)
                throw new ArgumentOutOfRangeException(nameof(maxRequestBytes));

            MaxRequestBytes = maxRequestBytes;
            // For example, maxParameterBytes 8388608 with maxRequestBytes 1048576 stores 1048576.
            MaxParameterBytes = Math.Min(maxParameterBytes, maxRequestBytes);
            MaxHeaderBytes = maxHeaderBytes;
            MaxDepth = maxDepth;
            MaxUrlLength = maxUrlLength;
            MaxParameters = maxParameters;
            MaxNameLength = maxNameLength;
        }

        /// <summary>
        /// A declared length above the limit fails at once, while a negative one (such as -1 for
        /// unknown) passes on to the read caps. The accepted encodings are null, empty, "identity"
        /// and "gzip", in any case.
        /// </summary>
        public Stream OpenHttpBody(Stream input, long contentLength, string encoding)
        {
            if (contentLength > MaxRequestBytes)
                throw new InputLimitExceededException();
            if (!string.IsNullOrEmpty(encoding) &&
                !string.Equals(encoding, "identity", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(encoding, "gzip", StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Unsupported request content encoding.");

            // The MaxRequestBytes cap is applied twice, once around the raw input and once around
            // the decoded stream, so for gzip the limit covers the bytes both before and after
            // decompression.
            Stream decoded = new LimitedReadStream(input, MaxRequestBytes);
            if (string.Equals(encoding, "gzip", StringComparison.OrdinalIgnoreCase))
                decoded = new GZipStream(decoded, CompressionMode.Decompress);
            return new LimitedReadStream(decoded, MaxRequestBytes);
        }

        /// <summary>
        /// Starts with every default value and is replaced only through ConfigureDefault.
        /// </summary>
        private static RpcInputLimits _default = new RpcInputLimits();
    }
}
