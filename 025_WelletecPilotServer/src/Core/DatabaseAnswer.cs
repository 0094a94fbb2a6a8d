/*
 * A protobuf envelope for the outcome of a database call, tagged with the request Identity,
 * carrying either a Result or an Error built from an exception.
 */
using ProtoBuf;
using System;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server.Core
{
    [ProtoContract]
    public class DatabaseAnswer<T>
    {
        [ProtoMember(1)]
        public Guid Identity { get; set; }

        [ProtoMember(2)]
        public T Result { get; set; }

        [ProtoMember(4)]
        public ProtoExceptionInfo Error { get; set; }

        /// <summary>
        /// This property is not a ProtoMember, so only the sending side sees the original
        /// exception; a deserialized answer carries just Error.
        /// </summary>
        public Exception Exception { get; }

        public DatabaseAnswer() { }

        public DatabaseAnswer(T result, Guid identity)
        {
            Result = result;
            Identity = identity;
        }

        public DatabaseAnswer(Exception exception, Guid identity)
        {
            Error = ProtoExceptionInfo.Serialize(exception);
            Exception = exception;
            Identity = identity;
        }
    }
}
