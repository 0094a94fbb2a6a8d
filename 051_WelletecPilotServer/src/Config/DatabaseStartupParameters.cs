/*
 * Holds the settings one database is started with: its name, connection string and password, file
 * archives, Redis settings, and paths for the index, snapshots and storage file.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Config
{
    public class DatabaseStartupParameters
    {
        public string Name { get; set; }
        public List<FileArchiveParameters> FileArchives { get; set; }
        public string ConnectionString { get; set; }
        public string DbPassword { get; set; }
        public string IndexPath { get; set; }
        public string SnapshotPath { get; set; }
        public string FileName { get; set; }
        public RedisConfig RedisConfig { get; set; }
    }
}
