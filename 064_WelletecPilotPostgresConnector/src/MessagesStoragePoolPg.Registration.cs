using System;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    [MessageServerPool(DatabaseType.Postgres)]
    public partial class MessagesStoragePoolPg : IMessagesStoragePool
    {
    }
}
