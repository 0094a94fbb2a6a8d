/*
 * Sets up log4net either from an XML file next to the assembly or in code, where only the logger
 * named by RenderLoggerName gets a size-rolling UTF-8 file appender.
 */
using System.IO;
using System.Text;
using Welletec.Pilot.Bim.DataProvider;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Welletec.Pilot.BimViewer
{
    public static class LoggerSetup
    {
        /// <summary>
        /// Read by Configure, so it must be changed before Configure runs to attach the appender to
        /// another logger.
        /// </summary>
        public static string RenderLoggerName = "Render";

        public static void ConfigWithFile(string filename)
        {
            var fileInfo = new FileInfo(Path.Combine(DirectoryProvider.GetAssemblyPath(), filename));
            XmlConfigurator.Configure(fileInfo);
        }

        public static void Configure()
        {
            var hierarchy = (Hierarchy)log4net.LogManager.GetRepository();

            var patternLayout = new PatternLayout
                                    {
                                        ConversionPattern = "%date [%thread] %-5level [%logger{1}] %message%newline"
                                    };
            // log4net layouts and appenders apply their settings only in ActivateOptions, so these
            // calls must follow the property assignments.
            patternLayout.ActivateOptions();

            // Rolls by size: at 5MB the file becomes a backup and at most 3 backups are kept, so
            // roughly 20MB at most on disk.
            var roller = new RollingFileAppender
                             {
                                 File = DirectoryProvider.LogFile,
                                 RollingStyle = RollingFileAppender.RollingMode.Size,
                                 MaxSizeRollBackups = 3,
                                 MaximumFileSize = "5MB",
                                 AppendToFile = true,
                                 StaticLogFileName = true,
                                 Layout = patternLayout,
                                 Encoding = Encoding.UTF8
                             };

            roller.ActivateOptions();

            var renderLogger = hierarchy.GetLogger(RenderLoggerName, hierarchy.LoggerFactory);
            renderLogger.Hierarchy = hierarchy;
            renderLogger.AddAppender(roller);
            renderLogger.Repository.Configured = true;
            renderLogger.Level = log4net.Core.Level.All;
            // Without additivity, render messages stay out of appenders on parent loggers such as
            // the root.
            renderLogger.Additivity = false;

            hierarchy.Configured = true;
        }
    }
}
