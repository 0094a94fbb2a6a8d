/*
 * Carries the outcome of a database call in protobuf form: a typed Result or exception info, plus
 * a processing start time and a Guid identity. Each filled constructor sets only one of Result or
 * Error, leaving the other at its default.
 */
using ProtoBuf;
using System;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.RedisConnector.Dto
{
    [ProtoContract]
    public class DatabaseAnswer<T>
    {
        /// <summary>
        /// ProtoMember numbers are the field tags on the wire, so changing one breaks reading of
        /// data already serialized.
        /// </summary>
        [ProtoMember(1)]
        public Guid Identity { get; set; }

        [ProtoMember(2)]
        public T Result { get; set; }

        [ProtoMember(3)]
        public DateTime ProcessingStart { get; set; }

        [ProtoMember(4)]
        public ProtoExceptionInfo Error { get; set; }

        public DatabaseAnswer() { }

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
