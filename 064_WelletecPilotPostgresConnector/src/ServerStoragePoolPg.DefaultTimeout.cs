using System;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public partial class ServerStoragePoolPg : IServerStoragePool
    {
        public ServerStoragePoolPg(NpgsqlDataSource dataSource, IInheritableAccessApplier inheritableAccess, long? maxRequestSize)
            : this(dataSource, inheritableAccess, maxRequestSize, null)
        {
            // No write lock timeout given, so the default wait applies.
        }
    }
}
