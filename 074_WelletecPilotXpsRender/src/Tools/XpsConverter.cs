/*
 * Converts an OXPS file to XPS by running xpsconverter.exe from the application base directory as
 * a hidden process and waiting for it to finish. A nonzero exit code is logged together with the
 * command arguments and then raised as OxpsConvertationException; otherwise the output path is
 * returned. The one-argument overload picks a unique file name in the temp directory and delegates
 * to the two-argument overload.
 */
using System.Diagnostics;
using System;
using System.IO;
using log4net;
using Welletec.Pilot.Common;
using System.Windows.Xps.Packaging;

namespace Welletec.Pilot.XpsRender.Tools
{
    public class XpsConverter
    {
        static readonly ILog _logger = LogManager.GetLogger("XpsConverter");

        public static string ConvertOXpsToXps(string pathToFile, string pathToResultFile)
        {
            var startInfo = new ProcessStartInfo();
            startInfo.Arguments = "/XPS /InputFile=\"" + pathToFile + "\" /OutputFile=\"" + pathToResultFile + "\"";
            // Path.Combine with a single argument returns that argument unchanged, so the
            // executable path is the base directory text followed by a backslash and the file
            // name.
            startInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory) + "\\xpsconverter.exe";
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;

            using (Process p = Process.Start(startInfo))
            {
                // Blocks until the converter exits; ExitCode can only be read after the process
                // has ended.
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    _logger.Error("Failed to convert OXPS file. Exit code =\"" + p.ExitCode.ToString() +
                        "\" Arguments - \"" + startInfo.Arguments + "\"");
                    throw new OxpsConvertationException(Properties.Resources.FailedToConvertOxpsEdrwxfile);
                }
            }
            return pathToResultFile;
        }

        public static string ConvertOXpsToXps(string pathToFile)
        {
            // A fresh GUID in the name keeps separate conversions from writing to the same output
            // file.
            string targetfilename = string.Format("converted{0}.xps", System.Guid.NewGuid());
            string pathToResultFile = Path.Combine(Path.Combine(SpecialDirectoryProvider.GetTempPath(), targetfilename));
            return ConvertOXpsToXps(pathToFile, pathToResultFile);
        }
    }

    public class OxpsConvertationException : Exception
    {
        public OxpsConvertationException(string message) : base(message)
        {
        }
    }
}
