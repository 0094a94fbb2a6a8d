/*
 * Carries a process id and an optional byte payload. Equality and the hash code use only
 * ProcessId, so two requests for the same process compare equal whatever their data.
 */
using System;

namespace Welletec.Pilot.Server.ServerCommandApi
{
    class ServerCommandApiRequest
    {
        public Guid ProcessId { get; }
        public byte[] Data { get; }

        public ServerCommandApiRequest(Guid processId, byte[] data)
        {
            ProcessId = processId;
            Data = data;
        }

        /// <summary>
        /// Data stays null when this constructor is used.
        /// </summary>
        public ServerCommandApiRequest(Guid processId)
        {
            ProcessId = processId;
        }
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj is ServerCommandApiRequest && Equals((ServerCommandApiRequest)obj);
        }

        public bool Equals(ServerCommandApiRequest other)
        {
            return ProcessId == other.ProcessId;
        }

        /// <summary>
        /// Kept consistent with Equals, so requests with the same ProcessId land in the same hash
        /// bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return ProcessId.GetHashCode();
        }
    }
}
