/*
 * Builds an SQLiteCommand and sets parameter values, returning the command interface so that calls
 * can be chained.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.BimUtils.Database.BimReaders
{
    public interface IBimDatabaseAdapterCommand : IDisposable
    {
        SQLiteCommand BuildCommand();
        IBimDatabaseAdapterCommand WithCommandValue(string parameterName, object parameterValue);
    }
}
