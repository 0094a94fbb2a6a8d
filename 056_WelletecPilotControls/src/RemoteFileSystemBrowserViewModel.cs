using Welletec.Pilot.Client;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Controls
{
    /// <summary>
    /// The state of the server file system browser: what it picks, where, and the node picked
    /// (null until the user accepts one).
    /// </summary>
    public class RemoteFileSystemBrowserViewModel
    {
        public RemoteFileSystemBrowserViewModel(RemoteFileSystemBrowserMode mode, IRemoteFileSystem remoteFileSystem,
            DialogServiceBase dialogService, bool showNetwork, bool showFiles)
        {
            Mode = mode;
            RemoteFileSystem = remoteFileSystem;
            DialogService = dialogService;
            ShowNetwork = showNetwork;
            ShowFiles = showFiles;
        }

        public RemoteFileSystemBrowserMode Mode { get; }

        public IRemoteFileSystem RemoteFileSystem { get; }

        public DialogServiceBase DialogService { get; }

        public bool ShowNetwork { get; }

        public bool ShowFiles { get; }

        public string FileExtension { get; set; }

        public string HintMessage { get; set; }

        public FileSystemNodeWrapper SelectedNodeWrapper { get; set; }
    }

    /// <summary>
    /// A server file system node as the browser shows it.
    /// </summary>
    public class FileSystemNodeWrapper
    {
        public FileSystemNodeWrapper(FileSystemNode node)
        {
            Node = node;
        }

        public FileSystemNode Node { get; }
    }
}
