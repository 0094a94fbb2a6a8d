/*
 * Reads an MSI log and returns the text after its last "MainEngineThread is returning" marker, or
 * "0" when there is no log or no marker.
 */
namespace Welletec.Pilot.Updater.UI
{
    using System.IO;

    public class MsiLogFileReader
    {
        private readonly string _logFilename;

        public MsiLogFileReader(string logFilename)
        {
            _logFilename = logFilename;
        }

        public string GetInstallationResult()
        {
            // A missing path or file gives "0", the same as a log without the marker.
            if (string.IsNullOrEmpty(_logFilename) || !File.Exists(_logFilename))
            {
                return "0";
            }

            var lines = File.ReadAllLines(_logFilename);
            // Scanning from the end lets the latest marker win.
            for (var i = lines.Length - 1; i >= 0; i--)
            {
                if (lines[i].Contains("MainEngineThread is returning"))
                {
                    var index = lines[i].IndexOf("MainEngineThread is returning", System.StringComparison.InvariantCultureIgnoreCase);
                    // The extra one skips the space after the marker, so "MainEngineThread is
                    // returning 5" yields "5".
                    var errorNumberIndex = index + "MainEngineThread is returning".Length + 1;
                    var errorNumberLength = lines[i].Length - errorNumberIndex;
                    return lines[i].Substring(errorNumberIndex, errorNumberLength);
                }
            }

            return "0";
        }
    }
}
