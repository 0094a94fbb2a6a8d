using System;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Answer of a server command: the bytes the command returned and how it ended.
    /// </summary>
    [Serializable]
    public class ServerCommandRequestResult
    {
        public ServerCommandRequestResult(byte[] data, ServerCommandResult result)
        {
            Data = data;
            Result = result;
        }

        public byte[] Data { get; }
        public ServerCommandResult Result { get; }
    }
}
