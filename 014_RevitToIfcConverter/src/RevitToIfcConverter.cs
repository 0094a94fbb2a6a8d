/*
 * Converts .rvt files by driving a separately launched Revit process over named pipes. Initialize
 * finds the latest installed Revit, writes its add-in manifest and starts Revit.
 * InitRevitConnection then waits until Communicate receives "ok" over a pipe and sets a shared
 * event. Convert reuses that process, or restarts it, and sends each request through a client pipe
 * keyed by the process id. Initialize must run before Convert, because only Initialize sets the
 * executable path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO.Pipes;
using System.Threading;
using Welletec.Pilot.BimConverters.Core;
using Welletec.Pilot.DataClasses;
using RevitToIfcConverter.Core;
using RevitToIfcConverter.Core.Tools;
using System.Runtime.InteropServices;

namespace RevitToIfcConverter
{
    [Export(typeof(IConverterToIfc))]
    public class RevitToIfcConverter : IConverterToIfc, IPipeServerCommunicateStrategy
    {
        /// <summary>
        /// The limit is 360 s, six minutes, for the "ok" handshake; after that InitRevitConnection
        /// kills Revit and throws.
        /// </summary>
        private const int REVIT_APP_INITIALIZATION_TIMEOUT_SECONDS = 360;
        /// <summary>
        /// Communicate sets this on the pipe side and InitRevitConnection waits on it; a
        /// zero-timeout check also shows whether the current process ever finished starting.
        /// </summary>
        private readonly ManualResetEvent _revitProcessInitialized = new ManualResetEvent(false);
        private string _revitExecutablePath;
        private Process _revitProcess;
        private static uint WM_CLOSE = 16;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        public string Name => "RVT to IFC converter";

        public bool IsConverterInstalled()
        {
            return RevitIntegration.GetLatestVersionInfo() != null;
        }

        public void Initialize()
        {
            var versionInfo = RevitIntegration.GetLatestVersionInfo();
            _revitExecutablePath = versionInfo.ExecutablePath;
            RevitIntegration.InitRevitAddinManifest(versionInfo.Version, "RevitToIfcConverter");
            InitRevitConnection();
        }

        public void Dispose()
        {
            if (_revitProcess != null && !_revitProcess.HasExited)
            {
                // Sending WM_CLOSE to the main window asks Revit to shut down normally rather than
                // killing it; an exited or never-started process is skipped.
                SendMessage(_revitProcess.MainWindowHandle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
            _revitProcess?.Dispose();
        }

        /// <summary>
        /// Both rules match .rvt files, one for newly created files and one for updated ones, each
        /// with a fixed Id.
        /// </summary>
        public IEnumerable<DRule> Rules => new[]
        {
            new DRule
            {
                Id = Guid.Parse("{96DAADA2-A643-4342-81BF-66BF4040A207}"),
                ChangeType = ChangeType.Create,
                FileExtension = ".rvt"
            },
            new DRule
            {
                Id = Guid.Parse("{FA03D8DD-C518-4083-800E-D8C20C9FB472}"),
                ChangeType = ChangeType.Update,
                FileExtension = ".rvt"
            }
        };

        public IEnumerable<ConverterSettingDescriptor> Settings => new[]
        {
            new ConverterSettingDescriptor
            {
                Name = "CommonSettings",
                Title = "Common settings",
                Description = "Common settings"
            }
        };

        // Инициализирует подключение к процессу Revit
        // Если процесс Revit уже запущен - подключается к нему
        // Если процесса Revit не существует - запускает его и подключается к нему
        // Если после запуска Revit не удается установить подключение в течении определенного времени - генерируется исключение
        private void InitRevitConnection()
        {
            // A running, initialized process is reused; a new one starts only when none exists,
            // it has exited or it never signalled readiness.
            if (_revitProcess != null && !_revitProcess.HasExited && _revitProcessInitialized.WaitOne(0))
                return;

            // Clears any signal left by an earlier process, so the wait below can succeed only on
            // this new process's handshake.
            _revitProcessInitialized.Reset();
            _revitProcess = new Process
            {
                StartInfo = {FileName = _revitExecutablePath}
            };
            _revitProcess.Start();

            // The server, addressed by the new process id, must exist before the wait so the
            // add-in can connect and send "ok".
            using (var pServer = new PipeServer(this, RevitIntegration.BuildInitializationPipeAddress(_revitProcess.Id)))
            {
                var initSuccess = _revitProcessInitialized.WaitOne(TimeSpan.FromSeconds(REVIT_APP_INITIALIZATION_TIMEOUT_SECONDS));
                if (!initSuccess)
                {
                    if (!_revitProcess.HasExited)
                        _revitProcess.Kill();
                    throw new Exception("Revit initialization timeout exceeded.");
                }
            }
        }

        public string Convert(ConverterRequest request)
        {
            InitRevitConnection();
            // The check just above restarts a crashed or unready Revit before the request goes
            // out.
            var result = PipeClient.ProcessRvtFile(RevitIntegration.BuildConverterPipeAddress(_revitProcess.Id), request);
            // Replies beginning with "Error" carry Revit's message; an empty reply falls through
            // to the next check and is reported as a lost connection.
            if (result.StartsWith("Error"))
            {
                throw new Exception(result);
            }
            if (string.IsNullOrEmpty(result))
            {
                throw new Exception(request.Path + " file has not been converted. Connection is lost.");
            }
            return result;
        }

        public void Communicate(PipeStream stream)
        {
            // Any reply other than "ok" leaves the event unset, so the waiting caller runs on to
            // the timeout.
            var hi = stream.ReadString();
            if (hi == "ok")
            {
                _revitProcessInitialized.Set();
            }
        }
    }
}
