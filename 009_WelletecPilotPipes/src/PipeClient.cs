/*
 * Connects to a named pipe on the local machine and, for each command, serializes it to JSON and
 * writes it with StreamString's length-prefixed framing. It then blocks until the reply frame
 * arrives. The single stream is created in the constructor and disposed by Stop, so an instance
 * cannot be started again after Stop.
 */
using System;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using log4net;
using Newtonsoft.Json;

namespace Welletec.Pilot.Pipes
{
    public class PipeClient : IPipeClient
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(PipeClient));

        private readonly NamedPipeClientStream _pipeClient;

        public PipeClient(string pipeName)
        {
            _pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        }

        /// <summary>
        /// Default parameters are bound from the static type, so a call made through IPipeClient
        /// without an argument waits 1000 ms, not 5000. Connect throws TimeoutException when the
        /// server does not accept within that time.
        /// </summary>
        public void Start(int timeout = 5000)
        {
            if (_pipeClient.IsConnected)
                return;

            _pipeClient.Connect(timeout);
        }

        public void Stop()
        {
            try
            {
                // WaitForPipeDrain is only called on Windows, because other platforms do not
                // support it.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                    && _pipeClient.IsConnected)
                {
                    _pipeClient.WaitForPipeDrain();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                _pipeClient.Close();
                _pipeClient.Dispose();
            }
        }

        public string SendMessage(PipeCommand command)
        {
            // StreamString keeps no state of its own, so a new wrapper for each call still reads
            // and writes the same connected stream.
            var stream = new StreamString(_pipeClient);
            var message = JsonConvert.SerializeObject(command);
            stream.SendCommand(message);
            return stream.ReadAnswer();
        }
    }
}
