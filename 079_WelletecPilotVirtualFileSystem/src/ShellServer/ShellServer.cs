using System;
using System.IO.Pipes;
using System.Threading;
using log4net;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.VirtualFileSystem.ShellServer
{
    /// <summary>
    /// Listens on a local named pipe for the shell extension's requests and hands each connection
    /// to the strategy, one client at a time, on a background thread, until disposed.
    /// </summary>
    public class ShellServer : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ShellServer));

        private readonly IShellServerCommunicateStrategy _strategy;
        private readonly string _address;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        public ShellServer(IShellServerCommunicateStrategy strategy, string address)
        {
            _strategy = strategy ?? throw new ArgumentNullException(nameof(strategy));
            _address = address ?? throw new ArgumentNullException(nameof(address));
            new Thread(Processing) { IsBackground = true, Name = "ShellServer " + address }.Start();
        }

        public string Address => _address;

        private void Processing()
        {
            while (!_stop.IsCancellationRequested)
            {
                try
                {
                    using (var pipe = new NamedPipeServerStream(_address, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        pipe.WaitForConnectionAsync(_stop.Token).GetAwaiter().GetResult();
                        if (OperatingSystem.IsWindows())
                            _strategy.Communicate(pipe);
                        else
                            _strategy.CommunicateLinux(pipe);
                        if (pipe.IsConnected)
                            pipe.Disconnect();
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception e)
                {
                    // A broken connection ends only that request; the server keeps listening.
                    Logger.Error($"Shell server {_address}", e);
                    if (!_stop.IsCancellationRequested)
                        Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            _stop.Cancel();
        }
    }
}
