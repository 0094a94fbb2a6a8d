/*
 * Runs a named-pipe server and client in one process to check the round trip of a PipeCommand,
 * and, in a second class, starts the BIM worker's admin pipe and drives the admin tool's command
 * line against it. In the first test the server answers from inside MessageReceivedEvent with
 * SendToClient, and the client's SendMessage returns that answer. The second test redirects
 * Console.Out because the admin tool prints its answer there, and restores it afterwards.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Pipes;
using Xunit;

namespace Welletec.Pilot.Tests
{
    public class PipeCommandTests
    {
        // The program hands the pipe server its own log; this one drops the lines.
        private class SilentLog : ILogger
        {
            public void Error(Exception ex) { }
            public void InfoFormat(string format, params object[] args) { }
        }

        [Fact]
        public void A_command_sent_by_the_client_reaches_the_server_and_its_answer_comes_back()
        {
            // A fresh pipe name per run keeps concurrent test runs off each other's pipe.
            var name = "wp-test-" + Guid.NewGuid().ToString("N");
            var server = new PipeServer(name, new SilentLog(), 1, adminRightsRequired: false);
            PipeCommand received = null;
            server.MessageReceivedEvent += (s, e) =>
            {
                received = e.Message;
                // The reply echoes the path argument, so the assertion below proves both that Args
                // arrived intact, Cyrillic text and slash included, and that the answer reached
                // the client that asked.
                server.SendToClient("готово: " + e.Message.Args["path"]);
            };
            // The handler is attached before Start, and the server starts before the client
            // connects.
            server.Start();
            var client = new PipeClient(name);
            try
            {
                client.Start();
                var answer = client.SendMessage(new PipeCommand { CommandName = "reindex", Args = new Dictionary<string, string> { ["path"] = "Проект/Лист 1" } });

                Assert.Equal("готово: Проект/Лист 1", answer);
                Assert.Equal("reindex", received.CommandName);
            }
            finally
            {
                // Stopping both in finally frees the pipe name even when an assertion fails.
                client.Stop();
                server.Stop();
            }
        }
    }
}

namespace Welletec.Pilot.Tests
{
    using System.IO;
    using System.Threading.Tasks;
    using Welletec.Pilot.BimServer.pBimAdmin;
    using Welletec.Pilot.BimServer.Worker.Pipes;
    using Welletec.Pilot.BimServer.Worker.UpdateService;

    /// <summary>
    /// The BIM admin tool (046) against the worker's admin pipe (072) as the worker opens it for
    /// its BIM server (012), not connected to a Pilot-Server.
    /// </summary>
    public class BimAdminTests
    {
        [Fact]
        public void A_thread_count_asked_before_the_worker_has_connected_is_answered()
        {
            var logger = log4net.LogManager.GetLogger(typeof(BimAdminTests));
            // BimServerLogger wraps the BimServer and the pipe controller serves requests for that
            // wrapper; nothing here connects it to a server, which is the state this test needs.
            using var bimServer = new BimServer.Process.BimServerLogger(new BimServer.Process.BimServer(logger, ServerUpdateServiceFactory.GetServerUpdater()), logger);
            using var pipe = new PipeServerController(bimServer, logger);
            pipe.Start();
            var output = new StringWriter();
            var console = Console.Out;
            // Console output is redirected before the admin tool runs and restored in finally, so
            // later tests write to the real console again.
            Console.SetOut(output);
            try
            {
                using var admin = new CommandsController("BimAdmin", new CommandSender());
                admin.RegisterCommands();
                // -t asks for the thread count; InvokeCommand runs on a pool thread so that a hung
                // pipe shows up as the 30-second timeout instead of blocking the test for ever.
                var answered = Task.Run(() => admin.InvokeCommand(new[] { "-t" }));

                Assert.True(answered.Wait(TimeSpan.FromSeconds(30)), "no answer from the worker's pipe");
                // True means the command was handled, even though the worker can only say that the
                // count is not known yet.
                Assert.True(answered.Result);
            }
            finally
            {
                Console.SetOut(console);
            }
            // Checked after the console is restored, when all of the tool's output is in the
            // writer.
            Assert.Contains("Threads count is read once Pilot-BIM-Server has connected to Pilot-Server.", output.ToString());
        }
    }
}
