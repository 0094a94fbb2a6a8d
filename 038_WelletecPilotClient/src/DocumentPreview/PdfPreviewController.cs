/*
 * Runs a separate PdfPreviewHandler.exe process and embeds its main window in a WPF Grid so PDFs
 * can be previewed. Initialize starts the process, polls until it has a main window, connects an
 * IPC client to a server named from the process id, and reparents the window into a WinForms panel
 * inside a WindowsFormsHost. OpenStream must come after a successful Initialize: it writes the
 * document to a temp file and sends that path over IPC. Host resizes are passed to the child
 * window in device pixels. Dispose asks the process to close, releases the IPC client and deletes
 * the temp file.
 */
using Welletec.Pilot.Client.WinAPI;
using Welletec.Pilot.Core.IPC;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Threading;

namespace Welletec.Pilot.Client.DocumentPreview
{
  public class PdfPreviewController : IDisposable
  {
    private const int SHOW_WINDOW_TIMEOUT_IN_SECONDS = 10;
    private Process _process;
    private IntPtr _childHandle = IntPtr.Zero;
    private string _tempFilePath;
    private IpcClient _ipcClient;
    private WindowsFormsHost _host;

    public bool Initialize(Grid hostGrid, Action adobePdfIsNotInstalledCallback)
    {
      string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x86", "PdfPreviewHandler.exe");
      if (!File.Exists(path))
        throw new FileNotFoundException("Missing file: " + path);
      _process = new Process
      {
        StartInfo = new ProcessStartInfo(path, "start")
      };
      // The handler reads the exit code only when the process exits, so exit code 500 is reported
      // through the callback at any point in the process's life, even after Initialize has
      // returned.
      _process.Exited += (o, e) =>
      {
          if (_process.ExitCode == 500)
              adobePdfIsNotInstalledCallback();
      };
      _process.EnableRaisingEvents = true;
      _process.Start();
      // If the process exits or no main window appears within ten seconds, Initialize fails before
      // it adds anything to the grid.
      if (!WaitForProcessMainWindowHandle(_process, TimeSpan.FromSeconds(10.0)))
        return false;
      // The server name is derived from the process id, so this client can only reach the server
      // of the process started above.
      string serverName = PdfIpcServerHelper.GetIpcServerNameByProcessId(_process.Id);
      try
      {
        _ipcClient = new IpcClient(serverName, false);
      }
      catch (IpcServerNotFoundException)
      {
        return false;
      }
      _childHandle = _process.MainWindowHandle;
      _host = new WindowsFormsHost();
      hostGrid.Children.Add(_host);
      System.Windows.Forms.Panel panel = new System.Windows.Forms.Panel();
      panel.Show();
      // Reparenting the child process's top-level window into the panel makes it draw inside the
      // WPF layout.
      User32.SetParent(_childHandle, panel.Handle);
      _host.Child = panel;
      _host.SizeChanged += new SizeChangedEventHandler(host_SizeChanged);
      // The child window is sized once here, because SizeChanged fires only on later changes to
      // the host's size.
      SyncPreviewSize(_host.ActualWidth, _host.ActualHeight);
      return true;
    }

    public void OpenStream(Stream stream)
    {
      if (_ipcClient == null)
        throw new InvalidOperationException();
      // The handler process receives a file path instead of the stream itself, so the content is
      // copied to a temp file first.
      _tempFilePath = Path.GetTempFileName();
      using (FileStream fileStream = File.Create(_tempFilePath))
      {
        // Rewinding makes the whole document get copied even if the stream was read before.
        stream.Position = 0L;
        stream.CopyTo(fileStream);
      }
      InterprocessCommand command = new InterprocessCommand(PdfPreviewHandlerCommands.OpenFileCommand)
      {
        Data = Encoding.UTF8.GetBytes(_tempFilePath)
      };
      _ipcClient.SendCommand(command);
    }

    private void host_SizeChanged(object sender, SizeChangedEventArgs e) => this.SyncPreviewSize(e.NewSize.Width, e.NewSize.Height);

    private void SyncPreviewSize(double width, double height)
    {
      // WPF sizes are in 96-per-inch units and SetWindowPos expects pixels, so each side is scaled
      // by Dpi/96; for example, a width of 500 with Dpi.X of 144 becomes 750.
      int a = (int) (width * Dpi.X / 96.0);
      int b = (int) (height * Dpi.Y / 96.0);
      User32.SetWindowPos(this._childHandle, IntPtr.Zero, 0, 0, a, b, User32.Swp.Nozorder | User32.Swp.Noactivate);
    }

    private bool WaitForProcessMainWindowHandle(Process process, TimeSpan timeout)
    {
      TimeSpan zero = TimeSpan.Zero;
      // Polls every 50 ms and sums only the sleep time, so the real wait can run somewhat past the
      // timeout.
      while (process.MainWindowHandle == IntPtr.Zero)
      {
        if (process.HasExited)
          return false;
        TimeSpan timeSpan = TimeSpan.FromMilliseconds(50.0);
        Thread.Sleep(timeSpan);
        zero += timeSpan;
        if (zero > timeout)
          return false;
      }
      return true;
    }

    public void Dispose()
    {
      if (this._process != null)
      {
        // CloseMainWindow only asks the window to close; disposing the host is left to
        // process_Exited once the process has actually exited.
        this._process.CloseMainWindow();
        this._process.Exited += new EventHandler(this.process_Exited);
      }
      IpcClient ipcClient = this._ipcClient;
      if (ipcClient != null)
        ipcClient.Dispose();
      // No temp file exists if OpenStream was never called.
      if (!File.Exists(this._tempFilePath))
        return;
      File.Delete(this._tempFilePath);
    }

    private void process_Exited(object o, EventArgs e)
    {
      WindowsFormsHost host = this._host;
      if (host == null)
        return;
      // Exited is not raised on the UI thread, so the host is disposed through its dispatcher, and
      // _host is read again when that work actually runs.
      host.Dispatcher.RunAsync((Action) (() =>
      {
        WindowsFormsHost currentHost = this._host;
        if (currentHost == null)
          return;
        currentHost.DisposeWorkaround();
      }), DispatcherPriority.Normal);
    }
  }
}
