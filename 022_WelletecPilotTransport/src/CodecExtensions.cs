/*
 * Wraps a stream in a gzip decompressor or compressor when the encoding name is "gzip", and
 * otherwise returns the stream itself.
 */
using System.IO;
using System.IO.Compression;

namespace Welletec.Pilot.Transport
{
    public static class CodecExtensions
    {
        public static Stream DecodeTransportStream(this Stream stream, string encoding)
        {
            switch (encoding)
            {
                // The match is case-sensitive, so "GZIP" or null falls through to the raw stream.
                // The GZipStream takes ownership of the inner stream and closes it when disposed.
                case "gzip":
                    return new GZipStream(stream, CompressionMode.Decompress);
                default:
                    return stream;
            }
        }

        public static Stream EncodeTransportStream(this Stream stream, string encoding)
        {
            switch (encoding)
            {
                case "gzip":
                    return new GZipStream(stream, CompressionMode.Compress);
                default:
                    return stream;
            }
        }
    }
}
