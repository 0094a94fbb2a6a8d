/*
 * Protobuf contract for a command's reply: a ShellResult status plus an optional raw byte payload.
 */
using System.Runtime.InteropServices;
using ProtoBuf;

namespace Welletec.Pilot.Client.PilotStorage
{
    [ComVisible(false)]
    [ProtoContract]
    public class CommandInvokeResult
    {
        [ProtoMember(1)]
        public ShellResult Result { get; set; }

        [ProtoMember(2)]
        public byte[] Data { get; set; }
    }
}
