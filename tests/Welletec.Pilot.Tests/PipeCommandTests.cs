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
            var name = "wp-test-" + Guid.NewGuid().ToString("N");
            var server = new PipeServer(name, new SilentLog(), 1, adminRightsRequired: false);
            PipeCommand received = null;
            server.MessageReceivedEvent += (s, e) =>
            {
                received = e.Message;
                server.SendToClient("готово: " + e.Message.Args["path"]);
            };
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
                client.Stop();
                server.Stop();
            }
        }
    }
}
