/*
 * Holds a version and a directory as two settable properties, with no behaviour of its own.
 */
using Welletec.Pilot.Server.Core;
using Npgsql;
using Npgsql.Replication.PgOutput.Messages;
using System;

namespace Welletec.Pilot.PostgresConnector
{
    public class UpdateConfigDbParameters
    {
        public Version Version { get; set; }
        public string Directory { get; set; }
    }
}
