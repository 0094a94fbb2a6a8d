/*
 * Hosts the server end of the admin pipe. Start(listener) stores the command controller, builds a
 * log4net-backed PipeLogger and opens a PipeServer on the given name, or on "pilot_server_admin"
 * when none is given, the name CommandSender connects to. Each received message goes to the
 * controller's ProcessCommand, and replies go back through SendToAdminClient. Start must run
 * first, because it creates both the pipe server and the logger the other members use.
 */
using System;
using Welletec.Pilot.Pipes;
using Welletec.Pilot.Server.Pipes;

namespace Welletec.Pilot.Service.Pipes
{
    class ServicePipeServer : IPipeAdminServer
    {
        private ILogger _logger;
        private IPipeCommandController _listener;
        private PipeServer _pipeServer;
        private readonly string _pipeName;

        public ServicePipeServer(string pipeName = null)
        {
            _pipeName = pipeName;
        }

        public void Start(IPipeCommandController listener)
        {
            _listener = listener;
            var log = log4net.LogManager.GetLogger(typeof(ServicePipeServer));
            _logger = new PipeLogger(log);
            Start();
        }

        private void Start()
        {            
            _pipeServer = new PipeServer(string.IsNullOrWhiteSpace(_pipeName )? "pilot_server_admin": _pipeName, _logger,
                connectionsToPipes: 1);
            // The handler is attached before Start so that no incoming message is missed.
            _pipeServer.MessageReceivedEvent += MessageReceivedEvent;
            _pipeServer.Start();
        }

        private void MessageReceivedEvent(object sender, MessageReceivedEventArgs e)
        {
            _listener.ProcessCommand(e.Message);
        }

        public void SendToAdminClient(string message)
        {
            try
            {
                _pipeServer.SendToClient(message);
            }
            catch (Exception ex)
            {
                // Send failures are logged and swallowed, so the controller never sees an
                // exception from a reply.
                _logger.InfoFormat(ex.Message);
            }
        }

        public void Dispose()
        {
            // The null-conditional call makes Dispose harmless when Start never ran.
            _pipeServer?.Stop();
        }
    }
}
