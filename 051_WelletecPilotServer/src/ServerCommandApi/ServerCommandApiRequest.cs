/*
 * Carries a process id and optional payload. Equality and hashing use only ProcessId, so a request
 * built without data matches any request with that id in a dictionary or set.
 */
using System;

namespace Welletec.Pilot.Server.ServerCommandApi
{
    internal class ServerCommandApiRequest
    {
        public Guid ProcessId { get; }
        public byte[] Data { get; }

        public ServerCommandApiRequest(Guid processId, byte[] data)
        {
            ProcessId = processId;
            Data = data;
        }

        public ServerCommandApiRequest(Guid processId)
        {
            // Data stays null here; such instances serve as lookup keys.
            ProcessId = processId;
        }


        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            var key = obj as ServerCommandApiRequest;
            return key != null && Equals(key);
        }

        public bool Equals(ServerCommandApiRequest other)
        {
            return ProcessId == other.ProcessId;
        }

        public override int GetHashCode()
        {
            return ProcessId.GetHashCode();
        }
    }
}
