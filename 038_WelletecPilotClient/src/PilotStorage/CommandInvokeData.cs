/*
 * Protobuf contract for invoking a command: its Guid, a list of paths and an extra argument
 * string, with field numbers fixing the wire layout.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ProtoBuf;

namespace Welletec.Pilot.Client.PilotStorage
{
    [ComVisible(false)]
    [ProtoContract]
    public class CommandInvokeData
    {
        /// <summary>
        /// Paths has a private setter, so the list is created here for callers to fill.
        /// </summary>
        public CommandInvokeData()
        {
            Paths = new List<string>();
        }

        [ProtoMember(1)]
        public Guid CommandId { get; set; }

        [ProtoMember(2)]
        public List<string> Paths { get; private set; }

        [ProtoMember(3)]
        public string ExtraArgs { get; set; }
    }
}
