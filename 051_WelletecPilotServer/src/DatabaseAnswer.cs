/*
 * Wraps the result of a database call for protobuf transport, together with the caller-supplied
 * identity and the processing start time; on failure it carries exception info instead of a
 * result.
 */
using System;
using ProtoBuf;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server
{
    [ProtoContract]
    public class DatabaseAnswer<T>
    {
        /// <summary>
        /// The numeric tags identify fields on the wire, so changing them breaks reading data
        /// written with the old tags.
        /// </summary>
        [ProtoMember(1)]
        public Guid Identity { get; set; }

        [ProtoMember(2)]
        public T Result { get; set; }

        [ProtoMember(3)]
        public DateTime ProcessingStart { get; set; }

        [ProtoMember(4)]
        public ProtoExceptionInfo Error { get; set; }

        /// <summary>
        /// protobuf-net uses this parameterless constructor to create the object during
        /// deserialization.
        /// </summary>
        public DatabaseAnswer()
        {
        }

        public DatabaseAnswer(T result, DateTime processingStart, Guid identity)
        {
            Result = result;
            ProcessingStart = processingStart;
            Identity = identity;
        }

        public DatabaseAnswer(ProtoExceptionInfo ex, DateTime processingStart, Guid identity)
        {
            Error = ex;
            ProcessingStart = processingStart;
            Identity = identity;
        }
    }
}
