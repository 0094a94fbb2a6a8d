/*
 * Configures log4net in code: a rolling log file under CommonApplicationData and a console
 * channel, both attached to the repository of the calling assembly. Instance builds the default
 * CadFarmApp logger on first use and returns that same ILog afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Filter;
using log4net.Layout;
using log4net.Repository;

namespace  PilotFilesListener
{
    public sealed class Logger
    {
        /// <summary>
        /// Lazy's default mode runs InitLog once, even when several threads ask at the same time.
        /// </summary>
        private static readonly Lazy<ILog> InstanceHolder = new Lazy<ILog>(() => InitLog());

        public static ILog Instance => InstanceHolder.Value;

        public static ILog InitLog() => InitLog("CadFarmApp");

        public static ILog InitLog(string loggerName)
        {
            RollingFileAppender rollingFileAppender = new RollingFileAppender();
            rollingFileAppender.AppendToFile = true;
            // The file name follows the logger name, so InitLog("Jobs") writes to
            // WELLETEC\CadFarmApp\Logs\Jobs.log.
            rollingFileAppender.File = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "WELLETEC\\CadFarmApp\\Logs\\" + loggerName + ".log");
            RollingFileAppender fileAppender = rollingFileAppender;
            PatternLayout patternLayout = new PatternLayout("%date [%thread] %-5level [%logger{1}] %message%newline");
            LevelMatchFilter levelMatchFilter = new LevelMatchFilter();
            // LevelMatchFilter matches only the exact level; events at other levels stay neutral,
            // and with no deny filter after this one they are still written.
            levelMatchFilter.LevelToMatch = log4net.Core.Level.All;
            levelMatchFilter.ActivateOptions();
            fileAppender.ImmediateFlush = true;
            fileAppender.AppendToFile = true;
            // Rolls by size and keeps up to 10 old files; MinimalLock holds the file open only
            // while writing.
            fileAppender.RollingStyle = RollingFileAppender.RollingMode.Size;
            fileAppender.MaxSizeRollBackups = 10;
            fileAppender.DatePattern = "yyyy - MM - dd";
            fileAppender.LockingModel = new FileAppender.MinimalLock();
            fileAppender.ActivateOptions();
            fileAppender.Layout = patternLayout;
            fileAppender.AddFilter(levelMatchFilter);
            fileAppender.Name = "RevitToIfcConverterAppender";
            ILoggerRepository repository = log4net.Core.LoggerManager.GetRepository(Assembly.GetCallingAssembly());
            BasicConfigurator.Configure(repository, fileAppender);
            LevelMatchFilter levelMatchFilter1 = new LevelMatchFilter();
            levelMatchFilter1.LevelToMatch = log4net.Core.Level.Error;
            levelMatchFilter1.AcceptOnMatch = true;
            levelMatchFilter1.ActivateOptions();
            ConsoleAppender toFilter = new ConsoleAppender();
            toFilter.ActivateOptions();
            toFilter.Layout = patternLayout;
            toFilter.AddFilter(levelMatchFilter1);
            // Error events are accepted by the first filter and all other events fall through to
            // DenyAllFilter, so the console shows only Error.
            toFilter.AddFilter(new DenyAllFilter());
            BasicConfigurator.Configure(repository, toFilter);
            return LogManager.GetLogger(loggerName);
        }
    }
}
