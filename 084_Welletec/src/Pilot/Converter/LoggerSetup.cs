/*
 * Configures log4net in code with three size-rolling log files in a per-user Logs folder. Each
 * file is named after the database and fed by exactly one named logger. InfoLogger writes bare
 * messages to the report log, ErrorLogger writes timestamped lines to the error log, and XmlLogger
 * writes to an XML file through MyXmlLayout. Setup adds appenders to the root each time it runs,
 * so calling it twice would duplicate output.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Filter;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Welletec.Pilot.Converter
{
    internal class LoggerSetup
    {
        public static void Setup(string dbname)
        {
            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();

            var patternInfoLayout = new PatternLayout
            {
                ConversionPattern = "%message%newline"
            };
            patternInfoLayout.ActivateOptions();

            var infoFilter = new LoggerMatchFilter();
            infoFilter.LoggerToMatch = "InfoLogger";
            infoFilter.AcceptOnMatch = true;

            var infoRolling = GreateRollingFileAppender(dbname, "_report.log", patternInfoLayout, infoFilter, "100MB");
            hierarchy.Root.AddAppender(infoRolling);

            var patternErrorLayout = new PatternLayout
            {
                ConversionPattern = "%date [%thread] %-5level %logger - %message%newline"
            };
            patternErrorLayout.ActivateOptions();

            var errorFilter = new LoggerMatchFilter();
            errorFilter.LoggerToMatch = "ErrorLogger";
            errorFilter.AcceptOnMatch = true;

            var errorRolling = GreateRollingFileAppender(dbname, "_error.log", patternErrorLayout, errorFilter, "100MB");
            hierarchy.Root.AddAppender(errorRolling);

            var patternXmlLayout = new PatternLayout
            {
                ConversionPattern = "%message%newline"
            };
            patternXmlLayout.ActivateOptions();

            var xmlFilter = new LoggerMatchFilter();
            xmlFilter.LoggerToMatch = "XmlLogger";
            xmlFilter.AcceptOnMatch = true;

            var xmlRolling = GreateRollingFileAppender(dbname, "_files_report.xml", patternXmlLayout, xmlFilter, "50MB");
            // The pattern layout passed in is replaced here, so this file is formatted by
            // MyXmlLayout.
            xmlRolling.Layout = new MyXmlLayout();
            hierarchy.Root.AddAppender(xmlRolling);

            // Debug on the root lets every level reach the appenders; the filters alone decide
            // which file gets an event.
            hierarchy.Root.Level = Level.Debug;
            hierarchy.Configured = true;
        }

        private static RollingFileAppender GreateRollingFileAppender(string dbname, string logfilename, ILayout patternLayout, IFilter filter, string maxSize)
        {
            var denyAllFilter = new DenyAllFilter();

            var rollingAppender = new RollingFileAppender();
            // Each run overwrites the log rather than appending. Past maxSize the file rolls over,
            // keeping up to 100 backups.
            rollingAppender.AppendToFile = false;
            // For dbname Test and _error.log, the file is Test_error.log in LogFolder.
            rollingAppender.File = Path.Combine(LogFolder, dbname + logfilename);
            rollingAppender.Layout = patternLayout;
            rollingAppender.MaxSizeRollBackups = 100;
            rollingAppender.MaximumFileSize = maxSize;
            rollingAppender.RollingStyle = RollingFileAppender.RollingMode.Size;
            rollingAppender.StaticLogFileName = true;
            rollingAppender.Encoding = Encoding.UTF8;
            rollingAppender.AddFilter(filter);
            // The match filter accepts this logger's events; all others fall through to the
            // DenyAll filter added after it.
            rollingAppender.AddFilter(denyAllFilter);
            rollingAppender.ActivateOptions();
            return rollingAppender;
        }

        private static string LocalApplicationData
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WELLETEC"); }
        }

        public static string LogFolder
        {
            get { return Path.Combine(LocalApplicationData, "Pilot-Converter", @"Logs\"); }
        }
    }

    public class MyXmlLayout : XmlLayoutBase
    {
        protected override void FormatXml(XmlWriter writer, LoggingEvent loggingEvent)
        {
            string[] splited = loggingEvent.RenderedMessage.Split('|');
            if (splited.Length != 2)
            {
                string append = loggingEvent.RenderedMessage;
                if (append == "header")
                {
                    writer.WriteStartDocument();
                    writer.WriteRaw($"{Environment.NewLine}<root>");
                }

                if (append == "footer")
                {
                    writer.WriteRaw("</root>");
                }

                return;
            }

            writer.WriteStartElement("file");
            writer.WriteAttributeString("pf", splited[0]);
            writer.WriteAttributeString("lf", splited[1]);
            writer.WriteEndElement();
        }
    }
}
