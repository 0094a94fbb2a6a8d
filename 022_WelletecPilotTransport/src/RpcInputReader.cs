/*
 * Reads length-prefixed protobuf frames from a bounded request stream under size and nesting
 * limits. Each frame starts with a base-128 varint length that must fit in 32 bits. The payload is
 * copied into a pooled buffer and deserialized with a private type model whose MaxDepth comes from
 * the limits. One reader is shared per MaxDepth value. Library failures surface as
 * InvalidDataException or InputLimitExceededException.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.IO;
using ProtoBuf;
using ProtoBuf.Meta;

namespace Welletec.Pilot.Transport
{
    internal sealed class RpcInputReader
    {
        /// <summary>
        /// Keyed only by MaxDepth, the one limit built into the model. Byte limits are passed to
        /// Read on each call instead.
        /// </summary>
        private static readonly ConcurrentDictionary<int, RpcInputReader> Readers = new ConcurrentDictionary<int, RpcInputReader>();
        private readonly RuntimeTypeModel _model;

        public RpcInputReader(RpcInputLimits limits)
        {
            _model = RuntimeTypeModel.Create();
            _model.IncludeDateTimeKind = true;
            _model.AllowParseableTypes = true;
            _model.MaxDepth = limits.MaxDepth;
        }

        public static RpcInputReader For(RpcInputLimits limits)
            => Readers.GetOrAdd(limits.MaxDepth, _ => new RpcInputReader(limits));

        public object Read(LimitedReadStream stream, Type type, int maxBytes)
        {
            uint length = 0;
            int shift = 0;
            while (true)
            {
                int b = stream.ReadByte();
                // The fifth byte carries bits 28 to 34, so any of its upper four bits would
                // overflow a uint. Example: bytes 0xAC 0x02 give 44 | (2 << 7) = 300.
                if (b < 0 || (shift == 4 && (b & 0xF0) != 0))
                    throw new InvalidDataException("Invalid RPC frame length.");
                length |= (uint)(b & 0x7F) << (shift * 7);
                if ((b & 0x80) == 0)
                    break;
                // A continuation bit on the fifth byte would call for a sixth byte, which cannot
                // fit.
                if (shift == 4)
                    throw new InvalidDataException("Invalid RPC frame length.");
                shift++;
            }

            // Checked before renting, so a claimed length larger than the data left in the stream
            // cannot force a large buffer.
            if (length > maxBytes || length > stream.Remaining)
                throw new InputLimitExceededException();

            int count = (int)length;
            // Rent can return a longer array, so count, not bytes.Length, bounds the payload here
            // and in ReadPayload.
            byte[] bytes = ArrayPool<byte>.Shared.Rent(count);
            try
            {
                int read = 0;
                while (read < count)
                {
                    int n = stream.Read(bytes, read, count - read);
                    if (n == 0)
                        throw new InvalidDataException("Incomplete RPC frame.");
                    read += n;
                }
                return ReadPayload(bytes, count, type);
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(bytes);
            }
        }

        internal object ReadPayload(byte[] bytes, Type type) => ReadPayload(bytes, bytes.Length, type);

        private object ReadPayload(byte[] bytes, int count, Type type)
        {
            using (var ms = new MemoryStream(bytes, 0, count))
            {
                try
                {
                    return _model.Deserialize(ms, null, type);
                }
                catch (ProtoException)
                {
                    throw new InvalidDataException("Invalid RPC parameter.");
                }
                catch (EndOfStreamException)
                {
                    throw new InvalidDataException("Truncated RPC parameter.");
                }
                catch (InvalidOperationException ex) when (ex.Message.StartsWith("Maximum model depth exceeded", StringComparison.Ordinal))
                {
                    throw new InputLimitExceededException();
                }
            }
        }
    }
}
