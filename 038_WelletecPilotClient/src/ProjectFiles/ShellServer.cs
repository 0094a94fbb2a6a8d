/*
 * Serves shell-extension requests over a named pipe whose name is built from the strategy's server
 * name and the storage's client name. The constructor starts a background thread that accepts one
 * client at a time, hands the connected pipe and the storage to the strategy, then disconnects and
 * waits for the next client. Dispose stops that thread by connecting to the pipe itself and
 * setting a stop flag under a shared lock.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Welletec.Pilot.ShellExtensions;
using log4net;
using System.IO.Pipes;

namespace Welletec.Pilot.Client.ProjectFiles
{
    public class ShellServer : IDisposable
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof (ShellServer));
        private readonly string _serverAddress;
        private readonly IPilotStorage _pilotStorage;
        private readonly IShellServerCommunicateStrategy _strategy;
        private readonly object _locker = new object();
        private NamedPipeServerStream _pipeServer;
        private bool _isStopped;

        public ShellServer(IPilotStorage pilotStorage, IShellServerCommunicateStrategy strategy)
        {
            if (pilotStorage == null) throw new ArgumentNullException("pilotStorage");
            if (strategy == null) throw new ArgumentNullException("strategy");

            _pilotStorage = pilotStorage;
            _strategy = strategy;
            _serverAddress = ShellClientConstants.BuildServerAddress(strategy.ServerName, pilotStorage.ClientName);
            StartListener();
        }

        private void StartListener()
        {
            new Thread(Processing) { IsBackground = true}.Start();
        }

        private void Processing()
        {
            while (true)
            {
                try
                {
                    // Grants read/write access to authenticated users.
                    var pSec = new PipeSecurity();
                    var psRule = new PipeAccessRule(
                        new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                        PipeAccessRights.ReadWrite, AccessControlType.Allow);

                    pSec.SetAccessRule(psRule);

                    // The pipe is two-way only when the strategy needs to reply; otherwise the
                    // server only reads.
                    var pipeDirection = _strategy.IsInOut ? PipeDirection.InOut : PipeDirection.In;
                    // The pipe allows one instance, uses byte mode and has buffer sizes of 0. The
                    // outer loop builds a new pipe after any exception.
                    using (_pipeServer = new NamedPipeServerStream(_serverAddress, pipeDirection, 1, PipeTransmissionMode.Byte, PipeOptions.None, 0, 0, pSec))
                    {
                        while (true)
                        {
                            _pipeServer.WaitForConnection();
                            lock (_locker)
                            {
                                // The shutdown connect from Dispose wakes WaitForConnection, and
                                // this lock waits until Dispose has set the flag. The thread then
                                // returns, and the using block disposes the pipe.
                                if (_isStopped) return;
                            }
                            _strategy.Communicate(_pilotStorage, _pipeServer);
                            _pipeServer.Disconnect();
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("ShellServer", ex);
                    // The error is logged, and after a 10 ms pause a fresh pipe is created and
                    // listening resumes.
                    Thread.Sleep(10);
                }
            }
        }

        public void Dispose()
        {
            ConnectToShutdown();
        }

        private void ConnectToShutdown()
        {
            using (var client = new NamedPipeClientStream(".", _serverAddress, PipeDirection.Out))
            {
                lock (_locker)
                {
                    // Connect has no timeout, so Dispose blocks until the server thread is waiting
                    // for a connection, for example while it is still serving an earlier client.
                    client.Connect();
                    _isStopped = true;
                }
            }
        }
    }
}
