// Stand-in for RevitToIfcConverter.Core, the library shared by the Revit-to-IFC converter plug-in
// and its Revit add-in: finding the installed Revit, the add-in manifest, and the named pipes the
// two talk over. Revit runs on Windows only and is not installed here: GetLatestVersionInfo finds
// no Revit (so IsConverterInstalled answers false) and the add-in manifest cannot be written.
// The pipes are real named pipes with length-prefixed UTF-8 strings.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using RevitToIfcConverter.Core.Tools;

namespace RevitToIfcConverter.Core
{
    /// <summary>An installed Revit: its version and executable.</summary>
    public class RevitVersionInfo
    {
        public string Version { get; set; }

        public string ExecutablePath { get; set; }
    }

    public static class RevitIntegration
    {
        /// <summary>The newest installed Revit; none is installed here.</summary>
        public static RevitVersionInfo GetLatestVersionInfo() => null;

        public static void InitRevitAddinManifest(string version, string addinName) =>
            throw new PlatformNotSupportedException("Revit is not available here.");

        public static string BuildInitializationPipeAddress(int processId) => $"RevitToIfcConverter_init_{processId}";

        public static string BuildConverterPipeAddress(int processId) => $"RevitToIfcConverter_convert_{processId}";
    }

    /// <summary>What a pipe server does with each client that connects.</summary>
    public interface IPipeServerCommunicateStrategy
    {
        void Communicate(PipeStream stream);
    }

    /// <summary>A named pipe server that hands every connection to its strategy until disposed.</summary>
    public class PipeServer : IDisposable
    {
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private readonly Thread _thread;

        public PipeServer(IPipeServerCommunicateStrategy strategy, string pipeName)
        {
            _thread = new Thread(() =>
            {
                while (!_cancel.IsCancellationRequested)
                {
                    try
                    {
                        using var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                        server.WaitForConnectionAsync(_cancel.Token).Wait();
                        strategy.Communicate(server);
                    }
                    catch (Exception)
                    {
                        if (_cancel.IsCancellationRequested)
                            return;
                    }
                }
            }) { IsBackground = true, Name = $"Pipe server {pipeName}" };
            _thread.Start();
        }

        public void Dispose()
        {
            _cancel.Cancel();
            _thread.Join(TimeSpan.FromSeconds(5));
        }
    }

    public static class PipeClient
    {
        /// <summary>
        /// Sends the request (as JSON) to the add-in's converter pipe and returns its answer (the IFC
        /// file's path, or a text starting with "Error"); an empty answer when the pipe breaks.
        /// </summary>
        public static string ProcessRvtFile(string pipeName, object request)
        {
            try
            {
                using var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
                client.Connect(TimeSpan.FromSeconds(30));
                client.WriteString(System.Text.Json.JsonSerializer.Serialize(request));
                return client.ReadString();
            }
            catch (Exception e) when (e is IOException || e is TimeoutException)
            {
                return string.Empty;
            }
        }
    }
}

namespace RevitToIfcConverter.Core.Tools
{
    /// <summary>Strings on a pipe: a 4-byte length, then the UTF-8 bytes.</summary>
    public static class PipeStreamExtensions
    {
        public static string ReadString(this Stream stream)
        {
            var length = new byte[4];
            stream.ReadExactly(length, 0, 4);
            var data = new byte[BitConverter.ToInt32(length, 0)];
            stream.ReadExactly(data, 0, data.Length);
            return Encoding.UTF8.GetString(data);
        }

        public static void WriteString(this Stream stream, string value)
        {
            var data = Encoding.UTF8.GetBytes(value);
            stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }
    }
}
