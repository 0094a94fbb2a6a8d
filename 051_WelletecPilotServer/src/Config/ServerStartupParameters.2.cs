/*
 * Plain settings bag that StartupCommandController.GetServerStartupParameters fills from
 * command-line arguments and ValidateStartParamScale then checks. The constructor creates
 * ServerParameters so port options can be written into it directly.
 */
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Config
{
    public class ServerStartupParameters
    {
        public ServerStartupParameters()
        {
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

        public bool IsSnapshotEnabled { get; set; }

        public string SettingsDirectory { get; set; }

        /// <summary>
        /// Both thread counts default to 100 when not given; other numbers default to zero and
        /// strings to null.
        /// </summary>
        public int CompletionPortThreads { get; set; } = 100;

        public int MinWorkerThreads { get; set; } = 100;

        /// <summary>
        /// When true, IndexPath may stay empty and the Configure fields go through the
        /// configure-mode checks in ValidateStartParamScale.
        /// </summary>
        public bool IsConfigureMode { get; set; }

        public string ConfigureDatabaseName { get; set; }

        public string ConfigureFileArchivePath { get; set; }

        public string ConfiguredPgConnectionString { get; set; }

        public string ConfiguredRedisConnectionString { get; set; }

        public string AuthenticationMode { get; set; }
    }
}
