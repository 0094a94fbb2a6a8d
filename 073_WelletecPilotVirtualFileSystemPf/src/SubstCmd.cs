/*
 * Runs subst.exe from the system folder to map folders to drive letters, remove mappings and list
 * existing ones. Every call goes through RunSubst, which reads both redirected streams decoded as
 * code page 866, waits for exit, and throws SubstCmdException on a non-zero exit code.
 * UnmountSafely and UnmountAll swallow those errors, while Mount and Unmount let them through to
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace Welletec.Pilot.VirtualFileSystem.Pfm
{
    public static class SubstCmd
    {
        /// <summary>
        /// Removes every mapping Mounted lists, or only those whose target contains
        /// clientMountFolderName. An error while listing silently ends the loop.
        /// </summary>
        public static void UnmountAll(string clientMountFolderName = null)
        {
            try
            {
                foreach (var drive in Mounted(clientMountFolderName))
                {
                    UnmountSafely(drive);
                }
            }
            catch
            {
            }
        }

        public static void UnmountSafely(char letter)
        {
            try
            {
                // For 'K' this runs subst with "/d K:".
                RunSubst(string.Format(CultureInfo.InvariantCulture, "/d {0}:", letter));
            }
            catch
            {
            }
        }

        public static void Unmount(char letter)
        {
            RunSubst(string.Format(CultureInfo.InvariantCulture, "/d {0}:", letter));
        }

        public static void Mount(char letter, string folderName)
        {
            // For 'K' and C:\Volumes\x this runs subst with K: "C:\Volumes\x". The quotes keep a
            // path with spaces as one argument.
            RunSubst(
                string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}: \"{1}\"",
                    letter,
                    folderName));
        }

        /// <summary>
        /// Runs subst with no arguments and parses lines such as "K:\: =&gt; C:\path". Splitting on
        /// ":\: =&gt; " gives "K" and "C:\path", and the first character of the first part is the
        /// letter. Lines with fewer than two parts are skipped. Being an iterator, it only runs
        /// subst when enumeration starts, so errors surface there.
        /// </summary>
        public static IEnumerable<char> Mounted(string clientMountFolderName)
        {
            string output = RunSubst(string.Empty);

            if (string.IsNullOrEmpty(output))
                yield break;

            string[] lines = output.Lines();
            foreach (string line in lines)
            {
                string[] items = line.Split(new[] { ":\\: => " }, StringSplitOptions.RemoveEmptyEntries);
                if (items.Length >= 2)
                {
                    // A null filter yields every letter. Otherwise the target path is matched by
                    // substring.
                    if (clientMountFolderName == null || items[1].Contains(clientMountFolderName))
                        yield return items[0][0];
                }
            }
        }

        /// <summary>
        /// Reads all of standard output, then all of standard error, then waits for exit.
        /// AppendLine adds one extra newline to the text that is returned.
        /// </summary>
        private static string RunSubst(string args)
        {
            using (Process process = Process.Start(CreateSubstProcessStartInfo(args)))
            {
                StringBuilder output = new StringBuilder();
                StringBuilder error = new StringBuilder();

                output.AppendLine(process.StandardOutput.ReadToEnd());
                error.AppendLine(process.StandardError.ReadToEnd());
                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    // The elevated-rights flag is always false from here.
                    throw new SubstCmdException(error.ToString(), output.ToString(), false);
                }

                return output.ToString();
            }
        }

        #region Options

        private  static string[] Lines(this string myStr)
        {
            // Splits on CRLF or LF and keeps empty entries, which Mounted then skips.
            return myStr.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
        }

        private static ProcessStartInfo CreateSubstProcessStartInfo(string args)
        {
            // Builds the full path to subst.exe from the system folder, so the result does not
            // depend on PATH.
            string systemRoot = Environment.GetFolderPath(Environment.SpecialFolder.System);
            return new ProcessStartInfo
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = Path.Combine(systemRoot, "subst.exe"),
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                Arguments = args,
                StandardErrorEncoding = Encoding.GetEncoding(866),
                StandardOutputEncoding = Encoding.GetEncoding(866),
            };
        }
        #endregion
    }
    /// <summary>
    /// Keeps subst's error and output text separately, plus an elevated-rights flag. The message
    /// joins error and output with a space.
    /// </summary>
    public class SubstCmdException : ApplicationException
    {
        private readonly string _error;
        private readonly string _output;
        private readonly bool _isRightsElevated;

        public SubstCmdException(string error, string output, bool isUnderElevatedRights = false)
            : base(error + " " + output)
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
