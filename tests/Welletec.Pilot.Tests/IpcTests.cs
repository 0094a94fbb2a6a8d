using System;
using System.Text;
using System.Threading;
using Welletec.Pilot.Core.IPC;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The single-instance IPC of the desktop programs (021 UpdaterUI, 038 client): a server per
    /// id receives the commands a client sends; a second server of the id is refused.
    /// </summary>
    public class IpcTests
    {
        private static string NewId() => "test-" + Guid.NewGuid().ToString("N");

        [Fact]
        public void CommandReachesTheServerOfItsId()
        {
            var id = NewId();
            using (var server = new IpcServer(id, true))
            {
                InterprocessCommand received = null;
                server.CommandReceived += (s, e) => received = e.Command;

                using (var client = new IpcClient(id, true))
                    client.SendCommand(new InterprocessCommand(IpcCommands.Updated) { Data = Encoding.UTF8.GetBytes("1603;install.log") });

                Assert.Equal(IpcCommands.Updated, received.Id);
                Assert.Equal("1603;install.log", Encoding.UTF8.GetString(received.Data));

                // the server takes the next command on a new connection
                using (var client = new IpcClient(id, true))
                    client.SendCommand(new InterprocessCommand(IpcCommands.ActivateApplication));
                Assert.Equal(IpcCommands.ActivateApplication, received.Id);
                Assert.Empty(received.Data);
            }
        }

        [Fact]
        public void SecondServerOfAnIdIsRefusedAndNoServerIsNotFound()
        {
            var id = NewId();
            using (new IpcServer(id))
            {
                Assert.Throws<IpcServerWithSameIdIsRunningException>(() => new IpcServer(id));
            }

            // once the first is gone the id is free again, and a client of an id no one serves fails
            using (new IpcServer(id)) { }
            Assert.Throws<IpcServerNotFoundException>(() => new IpcClient(NewId()));
        }
    }
}
