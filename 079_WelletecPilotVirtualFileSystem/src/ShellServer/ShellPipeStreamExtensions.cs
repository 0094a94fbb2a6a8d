using System;
using System.IO;
using System.Text;
using ProtoBuf;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.VirtualFileSystem.ShellServer
{
    /// <summary>
    /// The wire form of the shell pipes: messages as protobuf with a length prefix, paths as UTF-8
    /// text with a 4-byte length, an icon as one byte.
    /// </summary>
    public static class ShellPipeStreamExtensions
    {
        public static void SerializeAndWrite<T>(this Stream stream, T message)
        {
            Serializer.SerializeWithLengthPrefix(stream, message, PrefixStyle.Base128);
            stream.Flush();
        }

        public static T ReadAndDeserialize<T>(this Stream stream)
        {
            return Serializer.DeserializeWithLengthPrefix<T>(stream, PrefixStyle.Base128);
        }

        public static void WriteString(this Stream stream, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            stream.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        /// <summary>
        /// Null when the stream ends before the whole string came.
        /// </summary>
        public static string ReadString(this Stream stream)
        {
            var lengthBytes = ReadExactly(stream, 4);
            if (lengthBytes == null)
                return null;
            var length = BitConverter.ToInt32(lengthBytes, 0);
            if (length < 0)
                return null;
            var bytes = ReadExactly(stream, length);
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// The next byte, or -1 when the stream has ended or broke.
        /// </summary>
        public static int ReadByteSafe(this Stream stream)
        {
            try
            {
                return stream.ReadByte();
            }
            catch (IOException)
            {
                return -1;
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            var offset = 0;
            while (offset < count)
            {
                var read = stream.Read(buffer, offset, count - offset);
                if (read == 0)
                    return null;
                offset += read;
            }
            return buffer;
        }
    }
}
