using System;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// A running database as its owner (the database pool) holds it: the database itself plus the
    /// right to dispose it.
    /// </summary>
    public interface IDisposableDatabase : IDatabase, IDisposable
    {
    }
}
