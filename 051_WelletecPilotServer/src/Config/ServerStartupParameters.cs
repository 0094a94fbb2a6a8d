/*
 * Holds the values parsed from the server's command line. StartupCommandController fills them one
 * argument at a time and later checks them with ValidateStartParamScale.
 */
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Config
{
    public class ServerStartupParameters
    {
        public ServerStartupParameters()
        {
            // Created up front so the port options can be set without a null check.
            ServerParameters = new ServerParamaters();
        }
        
        public PgConnectionString PgConnectionString { get; set; }
        public ServerParamaters ServerParameters { get; set; }
        public string IndexPath { get; set; }
        public string SnapshotPath { get; set; }
        public string LogFilePath { get; set; }
        public int LogFileSize { get; set; }

        public bool IsReadOnlyNode { get; set; }
        public string PipeName { get; set; }
        /// <summary>
        /// Both thread counts default to 100 unless --completionportthreads or --minworkerthreads
        /// overrides them.
        /// </summary>
        public int CompletionPortThreads { get; set; } = 100;
        public int MinWorkerThreads { get; set; } = 100;
        /// <summary>
        /// When true, the configure options below are checked together, and the parser clears
        /// IndexPath.
        /// </summary>
        public bool IsConfigureMode { get; set; } = false;
        public bool IsSnapshotEnabled { get; set; }
        public string SettingsDirectory { get; set; }
        public string ConfigureDatabaseName { get; set; }
        public string ConfigureFileArchivePath { get; set; }
        public string ConfiguredPgConnectionString { get; set; }
        public string ConfiguredRedisConnectionString { get; set; }
        public string AuthenticationMode { get; set; }
        public string AccessTokenSecret { get; set; }
    }
}
