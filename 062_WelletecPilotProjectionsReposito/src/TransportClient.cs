using System;
using System.IO;

namespace Welletec.Pilot.Transport
{
    /// <summary>
    /// Reads what the server sends back over the transport outside an HTTP reply.
    /// </summary>
    public static class TransportClient
    {
        /// <summary>
        /// The exception in an error payload as ProtoExceptionInfo.GetExceptionData writes it (one
        /// length-prefixed ProtoExceptionInfo frame), read the way HttpPilotClient reads an error
        /// reply.
        /// </summary>
        public static Exception ReadException(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                return ProtoExceptionInfo.Deserialize(TransportSerializer.Deserialize<ProtoExceptionInfo>(stream));
            }
        }
    }
}
