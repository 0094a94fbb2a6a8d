/*
 * Serves one client connection at a time over a named pipe and recycles the pipe after each
 * exchange. Start creates a stream and waits asynchronously for a client. The connection callback
 * then reads one frame, checks administrator rights if required, deserializes the PipeCommand and
 * raises MessageReceivedEvent. The subscriber answers through SendToClient, which writes the reply
 * and then calls Stop and Start so the next client can connect. The callback and SendToClient both
 * go through CallThreadSafeAsync, which uses a one-slot semaphore so their bodies never overlap.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Pipes;
using log4net;
using Newtonsoft.Json;
using System.IO.Pipes;

namespace Welletec.Pilot.Pipes
{
    public class PipeServer : IPipeServer
    {
        private readonly ILogger _logger;
        private readonly string _pipeName;
        private readonly int _maxNumberOfServerInstances;
        private readonly bool _adminRightsRequired;
        private readonly ServerStreamFactory _serverStreamFactory;
        private readonly PipeStreamSecurity _pipeStreamSecurity;
        private readonly object _lockingObject = new object();
        /// <summary>
        /// The count of 1 means only one queued action runs at a time; the others wait their turn
        /// in order.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Set true once a client has connected and sent a frame, and reset after one reply is
        /// written. This limits each connection to a single answer.
        /// </summary>
        private bool _isWaitingResponse;
        private bool _isStopping;
        private NamedPipeServerStream _pipeStream;
        private StreamString _streamString;

        public PipeServer(string pipeName, ILogger logger, int maxNumberOfServerInstances = 10, bool adminRightsRequired = true)
        {
            _logger = logger;
            _pipeName = pipeName;
            _maxNumberOfServerInstances = maxNumberOfServerInstances;
            _adminRightsRequired = adminRightsRequired;
            _serverStreamFactory = new ServerStreamFactory();
            _pipeStreamSecurity = new PipeStreamSecurity();
        }

        public event EventHandler<MessageReceivedEventArgs> MessageReceivedEvent;

        public void Start()
        {
            _isStopping = false;
            try
            {
                _logger.InfoFormat("Pipe server start");
                _pipeStream = _serverStreamFactory.CreateStream(_pipeName, _maxNumberOfServerInstances);
                _logger.InfoFormat("Pipe server wait connection");
                // The stream itself is passed as the async state, so the callback works on the
                // stream that was waiting, not on whatever _pipeStream holds later.
                _pipeStream.BeginWaitForConnection(WaitForConnectionCallBack, _pipeStream);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }

        public void Stop()
        {
            _isStopping = true;
            try
            {
                if (_pipeStream.IsConnected)
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        _pipeStream.WaitForPipeDrain();
                    }
                    _pipeStream.Disconnect();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            finally
            {
                _pipeStream.Close();
                _pipeStream.Dispose();
            }
        }

        public void SendToClient(string message)
        {
            CallThreadSafeAsync(() =>
            {
                // A second SendToClient for the same connection finds the flag already false and
                // writes nothing.
                if (!_isWaitingResponse || _pipeStream == null)
                    return;
                try
                {
                    _streamString.SendCommand(message);
                      _logger.InfoFormat("Pipe send message");
                }
                catch (Exception e)
                {
                    _logger.InfoFormat(e.Message);
                }
                _isWaitingResponse = false;
            
                // The pipe is closed and reopened after every reply, so a connection carries
                // exactly one request and one answer.
                Stop();
                _logger.InfoFormat("Pipe server closed");
                Start();
            });
        }

        private void WaitForConnectionCallBack(IAsyncResult iar)
        {
            CallThreadSafeAsync(() =>
            {
                try
                {
                    var pipeServer = (NamedPipeServerStream)iar.AsyncState;
                    if (pipeServer == null)
                        return;

                    // When Stop closes a stream that is still waiting, this callback fires.
                    // CallThreadSafeAsync sees _isStopping and drops it, so no restart follows.
                    pipeServer.EndWaitForConnection(iar);
                    _isWaitingResponse = true;
                    _streamString = new StreamString(pipeServer);

                    var message = _streamString.ReadAnswer();
                    // The check runs after the frame has been read. A SecurityException thrown
                    // here reaches the catch with _isWaitingResponse already true, so the client
                    // receives the exception message as its reply.
                    if (_adminRightsRequired)
                    {
                        _pipeStreamSecurity.CheckPermissions(pipeServer.GetImpersonationUserName());
                    }
                    var pipeCommand = JsonConvert.DeserializeObject<PipeCommand>(message);
                    OnMessageReceived(pipeCommand);
                }
                catch (Exception e)
                {
                    // If the failure came before a client connected, there is nobody to answer, so
                    // the pipe is simply recycled.
                    if (!_isWaitingResponse)
                    {
                        _logger.InfoFormat(e.Message);
                        Stop();
                        _logger.InfoFormat("Pipe server closed");
                        Start();
                        return;
                    }
                    // This call runs inside the current locked action, so its own action waits on
                    // the semaphore and runs only after this callback has finished.
                    SendToClient(e.Message);
                }
            });
        }

        private void OnMessageReceived(PipeCommand message)
        {
            MessageReceivedEvent.SafeInvoke(this, new MessageReceivedEventArgs {Message = message});
        }

        private async Task CallThreadSafeAsync(Action action)
        {
            // _isStopping is checked again after the semaphore is acquired, because Stop may have
            // run while this call was waiting.
            if (_isStopping)
                return;

            await _semaphore.WaitAsync();

            try
            {
                if (!_isStopping)
                {
                    await Task.Run(() =>
                    {
                        action();
                        return;
                    });
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
