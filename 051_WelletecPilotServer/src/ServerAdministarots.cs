using System.Collections.Generic;
using Welletec.Pilot.Server.Core;
using ProtoBuf;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Protobuf contract holding the server administrators list at field number 1, empty by
    /// default.
    /// </summary>
    [ProtoContract]
    public class ServerAdministarots
    {
        [ProtoMember(1)]
        public List<ServerAdministratorPg> AdministratorsPg = new List<ServerAdministratorPg>();
    }
}
