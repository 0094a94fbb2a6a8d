using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Welletec.Pilot.Pipes;

namespace Welletec.Pilot.Core.IPC
{
    /// <summary>
    /// Sends commands to the IpcServer of an id; each command goes over its own pipe connection
    /// and returns once the server has handled it.
    /// </summary>
    public class IpcClient : IDisposable
    {
        private const int ConnectTimeout = 5000;
        private const int ConnectAttempts = 5;

        private readonly string _id;

        public IpcClient(string id, bool global = false)
        {
            _id = id;
            Mutex idMutex;
            if (!Mutex.TryOpenExisting(IpcServer.GetMutexName(id, global), out idMutex))
                throw new IpcServerNotFoundException(id);
            idMutex.Dispose();
        }

        public void SendCommand(InterprocessCommand command)
        {
            // 009's pipe server takes one command a connection and then opens its pipe anew; a
            // connection made while it does so breaks before the command is read, and is made again.
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    Send(command);
                    return;
                }
                catch (IOException) when (attempt < ConnectAttempts)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private void Send(InterprocessCommand command)
        {
            var pipeClient = new PipeClient(IpcServer.GetPipeName(_id));
            try
            {
                pipeClient.Start(ConnectTimeout);
                var answer = pipeClient.SendMessage(new PipeCommand
                {
                    CommandName = command.Id.ToString(),
                    Args = new Dictionary<string, string> { { IpcServer.DataArg, Convert.ToBase64String(command.Data ?? new byte[0]) } }
                });
                if (answer != IpcServer.Answer)
                    throw new InvalidOperationException(answer);
            }
            catch (TimeoutException ex)
            {
                throw new IpcServerNotFoundException(_id, ex);
            }
            finally
            {
                pipeClient.Stop();
            }
        }

        public void Dispose()
        {
        }
    }
}
