using System;
using System.Threading;
using Welletec.Pilot.Pipes;
using Welletec.Pilot.Service.Pipes;
using log4net;

namespace Welletec.Pilot.Core.IPC
{
    /// <summary>
    /// Receives commands for one id on a named pipe (009's PipeServer). The id is held by a named
    /// mutex while the server lives, so a second server with the same id (a second copy of the
    /// program) fails with IpcServerWithSameIdIsRunningException. A global id is seen from every
    /// session of the machine, a local one only from the caller's session.
    /// </summary>
    public class IpcServer : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(IpcServer));

        internal const string DataArg = "data";
        internal const string Answer = "ok";

        private readonly Mutex _idMutex;
        private readonly PipeServer _pipeServer;

        public IpcServer(string id, bool global = false)
        {
            bool createdNew;
            _idMutex = new Mutex(false, GetMutexName(id, global), out createdNew);
            if (!createdNew)
            {
                _idMutex.Dispose();
                throw new IpcServerWithSameIdIsRunningException(id);
            }

            _pipeServer = new PipeServer(GetPipeName(id), new PipeLogger(Logger), 1, false);
            _pipeServer.MessageReceivedEvent += OnMessageReceived;
            _pipeServer.Start();
        }

        public event EventHandler<CommandReceivedEventArgs> CommandReceived;

        internal static string GetMutexName(string id, bool global)
        {
            return (global ? @"Global\" : @"Local\") + "Welletec.Pilot.IPC." + id;
        }

        internal static string GetPipeName(string id)
        {
            return "Welletec.Pilot.IPC." + id;
        }

        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            var answer = Answer;
            try
            {
                int id;
                if (e.Message == null || !int.TryParse(e.Message.CommandName, out id))
                {
                    answer = "Unknown command: " + e.Message?.CommandName;
                    return;
                }

                string data;
                e.Message.Args.TryGetValue(DataArg, out data);
                var command = new InterprocessCommand(id);
                if (!string.IsNullOrEmpty(data))
                    command.Data = Convert.FromBase64String(data);
                CommandReceived?.Invoke(this, new CommandReceivedEventArgs(command));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                answer = ex.Message;
            }
            finally
            {
                _pipeServer.SendToClient(answer);
            }
        }

        public void Dispose()
        {
            _pipeServer.Stop();
            _idMutex.Dispose();
        }
    }
}
