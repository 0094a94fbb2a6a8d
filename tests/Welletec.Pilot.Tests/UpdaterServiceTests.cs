/*
 * Exercises the updater service through its named pipe. A collection fixture starts ServiceUpdater
 * once, and the tests reach it either through PilotUpdaterConnection or through a raw PipeClient.
 * Each test instance gets its own temporary folder, made in the constructor and deleted
 * recursively in Dispose, so packages, scripts and logs from different tests never mix. The unzip
 * tests check the folder's contents afterwards. The install test puts shell scripts on PATH,
 * serves the progress window's IPC id itself, and checks the command and data sent for each
 * outcome. It restores PATH and the log4net appender in finally, because both are process-wide.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Ionic.Zip;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using Welletec.Pilot.Core.IPC;
using Welletec.Pilot.Pipes;
using Welletec.Pilot.UpdateManager;
using Welletec.Pilot.Updater;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// xUnit creates one StartedService for every class that carries this collection name, and runs
    /// those classes one after another. This matters because the handler listens on a single fixed
    /// pipe name.
    /// </summary>
    [CollectionDefinition(Name)]
    public class UpdaterPipe : ICollectionFixture<UpdaterServiceTests.StartedService>
    {
        /// <summary>
        /// The definition and every [Collection] attribute must use exactly this string, or the
        /// fixture is not shared.
        /// </summary>
        public const string Name = "Updater pipe";
    }

    /// <summary>
    /// The updater service's side of an update: the client's connection (045) sends its commands
    /// over the updater pipe to the service's handler (002 ServiceUpdater), started as the service
    /// (027 UpdateService.OnStart) and its console host start it.
    /// </summary>
    [Collection(UpdaterPipe.Name)]
    public class UpdaterServiceTests : IDisposable
    {
        // The handler serves the updater's fixed pipe for the rest of the test run, to every
        // class of the UpdaterPipe collection.
        public class StartedService
        {
            public StartedService()
            {
                // xUnit runs this once for the collection, before its first test; every connection
                // in the tests below goes to the pipe this call starts serving.
                new ServiceUpdater().OnStart();
            }
        }

        /// <summary>
        /// Each test gets its own test-class instance, so each test gets its own folder. The "N"
        /// format writes the Guid as 32 hex digits with no dashes.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "wp-updater-" + Guid.NewGuid().ToString("N"));

        public UpdaterServiceTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // The recursive delete also removes extracted subfolders such as docs/.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Each entry holds "content of " followed by its own name, so a test can tell which entry
        /// an extracted file came from. The archive is always written to the same path in the test
        /// folder, which the damaged-package test reuses.
        /// </summary>
        private string MakePackage(params string[] entryNames)
        {
            var path = Path.Combine(_folder, "Pilot-update_25.1.zip");
            using (var zip = new ZipFile())
            {
                foreach (var name in entryNames)
                {
                    zip.AddEntry(name, Encoding.UTF8.GetBytes("content of " + name));
                }
                zip.Save(path);
            }
            return path;
        }

        /// <summary>
        /// A new connection is made and disposed for each call. Going by the tests, the answer is
        /// either the full path of the installer selected by the "Pilot-ICE_" prefix and "x64"
        /// platform, here Pilot-ICE_x64.msi, or an error text.
        /// </summary>
        private static string Unzip(string zipPath)
        {
            using (var connection = new PilotUpdaterConnection())
            {
                return connection.UnzipPackage(zipPath, "Pilot-ICE_", "x64");
            }
        }

        /// <summary>
        /// Paths are made relative with forward slashes and sorted ordinally, so assertions depend
        /// neither on enumeration order nor on the platform's separator. Ordinally, uppercase sorts
        /// before lowercase and "I" before "u", giving Pilot-ICE_x64.msi, Pilot-update_25.1.zip,
        /// docs/readme.txt.
        /// </summary>
        private string[] FilesInFolder()
        {
            return Directory.GetFiles(_folder, "*", SearchOption.AllDirectories)
                .Select(f => Path.GetRelativePath(_folder, f).Replace('\\', '/'))
                .OrderBy(f => f, StringComparer.Ordinal)
                .ToArray();
        }

        [Fact]
        public void The_package_sent_by_the_client_is_unpacked_beside_it_and_its_installer_named()
        {
            var package = MakePackage("source/Pilot-ICE_x64.msi", "source/docs/readme.txt", "notes/skipped.txt");

            var installer = Unzip(package);

            // The installer lands directly in the package's folder, not under source/.
            // docs/readme.txt keeps its subfolder, and notes/skipped.txt is not extracted at all,
            // as the folder listing below shows.
            Assert.Equal(Path.Combine(_folder, "Pilot-ICE_x64.msi"), installer);
            Assert.Equal("content of source/Pilot-ICE_x64.msi", File.ReadAllText(installer));
            Assert.Equal(new[] { "Pilot-ICE_x64.msi", "Pilot-update_25.1.zip", "docs/readme.txt" }, FilesInFolder());
        }

        [Fact]
        public void A_damaged_package_or_one_reaching_outside_its_folder_is_refused_and_nothing_unpacked()
        {
            var damaged = Path.Combine(_folder, "Pilot-update_25.1.zip");
            // The file begins with the two signature letters of a zip but has no archive structure
            // after them, so the answer is the library's error text instead of a path.
            File.WriteAllBytes(damaged, Encoding.UTF8.GetBytes("PK this is no zip archive"));

            var answer = Unzip(damaged);

            Assert.Equal("Cannot read that as a ZipFile", answer);
            Assert.Equal(new[] { "Pilot-update_25.1.zip" }, FilesInFolder());

            // Resolved against the package folder, source/../../escaped.msi ends in that folder's
            // parent directory, which is where the assertion below looks.
            var escaping = MakePackage("source/Pilot-ICE_x64.msi", "source/../../escaped.msi");

            answer = Unzip(escaping);

            Assert.Contains("outside of the target directory", answer);
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(_folder), "escaped.msi")));
            // The whole package is refused, including the valid installer entry listed before the
            // escaping one: only the package file remains.
            Assert.Equal(new[] { "Pilot-update_25.1.zip" }, FilesInFolder());
        }

        [Fact]
        public void An_unknown_command_is_answered_with_an_error()
        {
            // A raw client on the updater's fixed pipe name, used so that a command name
            // PilotUpdaterConnection would never send can be sent.
            var client = new PipeClient("welletec_pilot_updater_pipe");
            try
            {
                client.Start();
                var answer = client.SendMessage(new PipeCommand { CommandName = "RemoveServer" });

                Assert.Equal("Unknown command: RemoveServer", answer);
            }
            finally
            {
                // The client is stopped in finally, so a failed assertion does not leave it
                // connected for the next test.
                client.Stop();
            }
        }

        /// <summary>
        /// Writes a shell script that only its owner may read, write and run (mode 0700). Because
        /// _folder is put at the front of PATH, a script named after a program is found before the
        /// real one.
        /// </summary>
        private string Script(string name, string body)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return path;
        }

        /// <summary>
        /// The progress window (021 App, here its IPC id served in its place) is told how the
        /// installer the client handed over ended: its code and log, or that the application is gone;
        /// or, when the update fails before the install, to see the updater's own log.
        /// </summary>
        [Fact]
        public void The_progress_window_is_told_how_the_install_ended()
        {
            // The application being updated: a script that exits 0, whose full path goes to the
            // updater. The second case below deletes this file.
            var app = Script("Pilot-ICE", "exit 0");
            var package = Path.Combine(_folder, "Pilot-ICE_x64.msi");
            File.WriteAllText(package, "msi");
            var path = Environment.GetEnvironmentVariable("PATH");
            // Putting _folder first makes the msiexec scripts written below resolve ahead of
            // anything on the original PATH, which finally restores.
            Environment.SetEnvironmentVariable("PATH", _folder + Path.PathSeparator + path);
            // The updater's own log, a file appender as its updater.config sets one.
            var updaterLog = new FileAppender { File = Path.Combine(_folder, "updater.log"), Layout = new PatternLayout("%message%newline") };
            updaterLog.ActivateOptions();
            // BasicConfigurator attaches the activated appender to the root of the repository that
            // the updater assembly's loggers use, so their lines reach updater.log.
            var repository = (Hierarchy)LogManager.GetRepository(typeof(PilotUpdaterController).Assembly);
            BasicConfigurator.Configure(repository, updaterLog);
            try
            {
                // The test serves the progress window's IPC id itself and queues every command it
                // receives, so each outcome can be awaited with a 30-second timeout.
                using (var window = new IpcServer("Pilot-UpdaterUI", true))
                {
                    var received = new BlockingCollection<InterprocessCommand>();
                    window.CommandReceived += (s, e) => received.Add(e.Command);

                    // an installer stand-in ending with ERROR_INVALID_PARAMETER, then one that removes the application
                    Script("msiexec", "exit 87");
                    using (var connection = new PilotUpdaterConnection())
                        connection.StartUpdateClient(int.MaxValue, "user", app, package);
                    Assert.True(received.TryTake(out var command, TimeSpan.FromSeconds(30)));
                    Assert.Equal(IpcCommands.Updated, command.Id);
                    var log = Path.Combine(new DirectoryHelper().GetInstallLogFolderPath(), "Pilot-ICE_x64_");
                    // The data is the exit code, a semicolon, then the install log path: the
                    // install log folder, Pilot-ICE_x64_ from the package name, 14 digits and
                    // .log. Regex.Escape keeps the folder's dots and separators literal.
                    Assert.Matches("^87;" + Regex.Escape(log) + "[0-9]{14}\\.log$", Encoding.UTF8.GetString(command.Data));

                    // This installer deletes the application script, so the window is told the
                    // application is gone instead of Updated; the data still begins with the
                    // install log path.
                    Script("msiexec", "rm " + app);
                    using (var connection = new PilotUpdaterConnection())
                        connection.StartUpdateClient(int.MaxValue, "user", app, package);
                    Assert.True(received.TryTake(out command, TimeSpan.FromSeconds(30)));
                    Assert.Equal(IpcCommands.ApplicationDeletedAfterUpdate, command.Id);
                    Assert.StartsWith(log, Encoding.UTF8.GetString(command.Data));

                    // a package gone before the install: no installer log is written, the updater's names why
                    using (var connection = new PilotUpdaterConnection())
                        connection.StartUpdateClient(int.MaxValue, "user", app, Path.Combine(_folder, "Pilot-ICE_x86.msi"));
                    Assert.True(received.TryTake(out command, TimeSpan.FromSeconds(30)));
                    Assert.Equal(IpcCommands.UpdateErrorSeeLog, command.Id);
                    // the first file appender of the process: here the daemon's when an earlier test started it
                    var named = Encoding.UTF8.GetString(command.Data);
                    Assert.True(File.Exists(named), named);
                    // The named log is polled for up to 10 seconds (100 tries 100 ms apart) for
                    // the line before the final assertion reads it.
                    for (var i = 0; i < 100 && !File.ReadAllText(named).Contains("No update package found"); i++)
                        Thread.Sleep(100);
                    Assert.Contains("No update package found: " + Path.Combine(_folder, "Pilot-ICE_x86.msi"), File.ReadAllText(named));
                }
            }
            finally
            {
                // The appender is removed and closed, and PATH is put back, so later tests in the
                // process see the original logging and PATH.
                repository.Root.RemoveAppender(updaterLog);
                updaterLog.Close();
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
