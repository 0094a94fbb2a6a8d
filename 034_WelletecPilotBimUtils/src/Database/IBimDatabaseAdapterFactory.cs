/*
 * Internal factory that returns a reader adapter for an SQLite connection and version, with the
 * reader version as an out value.
 */
using Welletec.Pilot.BimUtils.Database.BimReaders;

namespace Welletec.Pilot.BimUtils.Database
{
    internal interface IBimDatabaseAdapterFactory
    {
        IBimDatabaseReaderAdapter GetReader(System.Data.SQLite.SQLiteConnection connection, long version, IModelPartInfo modelPart, out long readerVersion);
    }
}
