/*
 * Runs the Windows subst tool as a child process to map drive letters onto folders, list the
 * current mappings and remove them. Every operation goes through RunCmd, which waits for the tool
 * and turns a nonzero exit code into SubstCmdException. Mounted parses the listing, and UnmountAll
 * combines it with UnmountSafely, swallowing every error along the way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Welletec.Pilot.Client.ProjectFiles
{
    static class SubstCmd
    {
        public static void UnmountAll(string clientMountFolderName = null)
        {
            try
            {
                // Mounted is an iterator, so subst runs only when this loop starts. A failure
                // there is caught by the outer catch, while a failure on one letter is caught only
                // by UnmountSafely.
                foreach (var drive in Mounted(clientMountFolderName))
                    UnmountSafely(drive);
            }
            catch
            {
            }
        }

        public static void UnmountSafely(char letter)
        {
            try
            {
                RunCmd(string.Format("/d {0}:", letter));
            }
            catch
            {
            }
        }

        public static void Unmount(char letter)
        {
            RunCmd(string.Format("/d {0}:", letter));
        }

        public static void Mount(char letter, string folderName)
        {
            // For example, Mount('P', @"C:\Work") runs subst with the arguments P: "C:\Work"; the
            // quotes keep a path with spaces as one argument.
            RunCmd(string.Format("{0}: \"{1}\"", letter, folderName));
        }

        public static IEnumerable<char> Mounted(string clientMountFolderName)
        {
            var output = RunCmd(string.Empty);
            if (string.IsNullOrEmpty(output))
                yield break;

            var rows = output.Lines();
            foreach (var row in rows)
            {
                // A listing row such as X:\: => C:\Work splits into X and C:\Work, and the first
                // character gives the letter. Blank or unmatched rows yield fewer than two parts
                // and are skipped. A null filter keeps every row; otherwise the target must
                // contain the filter, compared case-sensitively.
                var parts = row.Split(new[] { ":\\: => " }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2 || (clientMountFolderName != null && !parts[1].Contains(clientMountFolderName)))
                    continue;
                yield return parts[0][0];
            }
        }

        static string RunCmd(string args)
        {
            using (var process = Process.Start(CreateProcessStartInfo(args)))
            {
                var output = new StringBuilder();
                var error = new StringBuilder();
                output.AppendLine(process.StandardOutput.ReadToEnd());
                error.AppendLine(process.StandardError.ReadToEnd());
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    // The exception carries both streams, each ending with the newline that
                    // AppendLine added, and always false for elevated rights.
                    throw new SubstCmdException(error.ToString(), output.ToString(), false);
                }

                return output.ToString();
            }
        }

        static string[] Lines(this string source)
        {
            return source.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
        }

        private static ProcessStartInfo CreateProcessStartInfo(string args)
        {
            return new ProcessStartInfo()
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = "subst.exe",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                Arguments = args,
                StandardErrorEncoding = Encoding.GetEncoding(866),
                StandardOutputEncoding = Encoding.GetEncoding(866),
            };
        }
    }

    public class SubstCmdException : ApplicationException
    {
        private readonly string _error;
        private readonly string _output;
        private readonly bool _isRightsElevated;

        public SubstCmdException(string error, string output, bool isUnderElevatedRights = false) : base(error + " " +  output)
        {
            _error = error;
            _output = output;
            _isRightsElevated = isUnderElevatedRights;
        }

        public string Error
        {
            get { return _error; }
        }

        public string Output
        {
            get { return _output; }
        }

        public bool IsUnderElevatedRights
        {
            get { return _isRightsElevated; }
        }
    }
}
