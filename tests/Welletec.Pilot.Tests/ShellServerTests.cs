/*
 * Runs the shell command pipe server against a proxy controller and a plain named-pipe client.
 * Send starts a server on a unique address, writes one request in the serialized form the server
 * reads, and reads back the result before the using blocks close both ends. The tests check that a
 * command's id, paths and returned bytes cross the pipe unchanged, and that an exception in the
 * controller comes back as an Error result with no data.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using Welletec.Pilot.Common;
using Welletec.Pilot.VirtualFileSystem.Commands;
using Welletec.Pilot.VirtualFileSystem.ContextMenu;
using Welletec.Pilot.VirtualFileSystem.ShellServer;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // ClientApp starts the command pipe as ShellServer(ShellCommandsStrategy(controller, dispatcher,
    // storage), BuildServerAddress("PilotCommandPipe", client)); a second instance sends its
    // CommandInvokeData there as ShellClient.Request writes it (ShellClient itself waits for the
    // pipe to drain, which only Windows' pipes do). The commands controller is the only part given
    // here: it answers Invoke.
    public class ShellServerTests
    {
        /// <summary>
        /// DispatchProxy routes every call on the interface to Invoke; only the controller's Invoke
        /// method is answered, and any other member throws NotSupportedException, so a test fails
        /// loudly if the server calls something else.
        /// </summary>
        public class Controller : DispatchProxy
        {
            public Func<Guid, IEnumerable<string>, string, byte[]> OnInvoke;

            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (method.Name != nameof(ICommandsController.Invoke))
                    throw new NotSupportedException(method.Name);
                // The arguments arrive boxed in declaration order: command id, paths, then the
                // extra arguments string.
                return OnInvoke((Guid)args[0], (IEnumerable<string>)args[1], (string)args[2]);
            }
        }

        private static CommandInvokeResult Send(Func<Guid, IEnumerable<string>, string, byte[]> onInvoke, CommandInvokeData request)
        {
            // DispatchProxy.Create returns an object typed as the interface that is also a
            // Controller, which is why the callback is set through a cast via object.
            var controller = DispatchProxy.Create<ICommandsController, Controller>();
            ((Controller)(object)controller).OnInvoke = onInvoke;
            // A random suffix keeps each call's pipe name distinct, so servers from different
            // tests don't collide.
            var address = ShellClientConstants.BuildServerAddress("PilotCommandPipe", "test-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            using (new ShellServer(new ShellCommandsStrategy(controller, new DummyDispatcher(), null), address))
            using (var client = new NamedPipeClientStream(".", address, PipeDirection.InOut))
            {
                // Waits up to 5000 ms for the server to accept the connection.
                client.Connect(5000);
                client.SerializeAndWrite(request);
                return client.ReadAndDeserialize<CommandInvokeResult>();
            }
        }

        [Fact]
        public void ACommandSentOverThePipeRunsAndItsDataComesBack()
        {
            var request = new CommandInvokeData { CommandId = CommandIds.ShowRecycleBin, ExtraArgs = "x" };
            request.Paths.Add(@"P:\project\a.dwg");
            Guid gotId = Guid.Empty;
            string[] gotPaths = null;

            // The callback records what reached the controller and returns the single byte 7,
            // which must come back unchanged.
            var result = Send((id, paths, args) => { gotId = id; gotPaths = paths.ToArray(); return new byte[] { 7 }; }, request);

            Assert.Equal(ShellResult.Ok, result.Result);
            Assert.Equal(new byte[] { 7 }, result.Data);
            Assert.Equal(CommandIds.ShowRecycleBin, gotId);
            Assert.Equal(new[] { @"P:\project\a.dwg" }, gotPaths);
        }

        [Fact]
        public void AFailingCommandAnswersError()
        {
            var result = Send((id, paths, args) => throw new InvalidOperationException("no"), new CommandInvokeData { CommandId = CommandIds.QuitClient });

            Assert.Equal(ShellResult.Error, result.Result);
            // A failing command answers with an Error result and no data.
            Assert.Null(result.Data);
        }
    }
}
