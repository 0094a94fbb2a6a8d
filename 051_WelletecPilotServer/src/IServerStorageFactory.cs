using Welletec.Pilot.Server.Core;
using System;

namespace Welletec.Pilot.Server
{
  /// <summary>
  /// Creates the storage pools and changeset queue for each database connection.
  /// </summary>
  public interface IServerStorageFactory : IDisposable
  {
    IServerStoragePool GetStoragePool(IDatabaseConnectionData config);

    IMessagesStoragePool GetMessageStoragePool(IDatabaseConnectionData config);

    /// <summary>
    /// The queue is built over a pool, so get the pool first.
    /// </summary>
    IChangesetQueue GetChangesetQueue(IServerStoragePool pool, IDatabaseConnectionData config);

    /// <summary>
    /// Forgets what was cached for the database's connection, so the next pool reads its schema
    /// again (an update renames the schema).
    /// </summary>
    void ForgetStoragePool(IDatabaseConnectionData config);
  }
}
