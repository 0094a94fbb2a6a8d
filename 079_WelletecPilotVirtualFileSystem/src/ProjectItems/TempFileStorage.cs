using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.VirtualFileSystem.Settings;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    /// <summary>
    /// Temporary files live on the local disk, never in Pilot:
    /// {root}/TempFiles/{folder id}/{id}.~tmp holds the content and {id}.name its name; a hidden
    /// one has {id}.hidden beside it.
    /// </summary>
    public class TempFileStorage : ITempFileStorage
    {
        private const string ContentExtension = ".~tmp";

        private const string NameExtension = ".name";

        private const string HiddenExtension = ".hidden";

        private readonly string _rootFolder;

        private readonly IProjectItemStateChangedNotifier _itemStateChangedNotifier;

        private readonly IStorageSettings _settings;

        private readonly IContextThreadDispatcher _storageDispatcher;

        public TempFileStorage(string rootFolder, IProjectItemStateChangedNotifier itemStateChangedNotifier, IStorageSettings settings,
            IContextThreadDispatcher storageDispatcher)
        {
            _rootFolder = Path.Combine(rootFolder, "TempFiles");
            _itemStateChangedNotifier = itemStateChangedNotifier;
            _settings = settings;
            _storageDispatcher = storageDispatcher;
        }

        public TempFile Create(string name, IFolderItem parent)
        {
            var folder = GetFolder(parent);
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, Guid.NewGuid() + ContentExtension);
            File.WriteAllBytes(path, Array.Empty<byte>());
            File.WriteAllText(Path.ChangeExtension(path, NameExtension), name);
            var tempFile = new TempFile(name, path, this, _itemStateChangedNotifier, _settings, _storageDispatcher) { Parent = parent };
            parent.AddChild(tempFile, NotificationMode.Notify);
            return tempFile;
        }

        public void Delete(TempFile tempFile, IFolderItem parent)
        {
            foreach (var extension in new[] { ContentExtension, NameExtension, HiddenExtension })
                File.Delete(Path.ChangeExtension(tempFile.LocalPath, extension));
        }

        public IEnumerable<TempFile> GetTempFiles(IFolderItem parent)
        {
            var folder = GetFolder(parent);
            if (!Directory.Exists(folder))
                return Enumerable.Empty<TempFile>();
            return Directory.GetFiles(folder, "*" + ContentExtension)
                .Where(x => File.Exists(Path.ChangeExtension(x, NameExtension)))
                .Select(x => new TempFile(File.ReadAllText(Path.ChangeExtension(x, NameExtension)), x, this, _itemStateChangedNotifier, _settings, _storageDispatcher))
                .ToList();
        }

        /// <summary>
        /// The content goes to the new folder's directory; the name given is returned.
        /// </summary>
        public string Move(TempFile tempFile, string newTitle, IFolderItem oldParent, IFolderItem newParent)
        {
            var folder = GetFolder(newParent);
            Directory.CreateDirectory(folder);
            var newPath = Path.Combine(folder, Path.GetFileName(tempFile.LocalPath));
            foreach (var extension in new[] { ContentExtension, HiddenExtension })
            {
                var from = Path.ChangeExtension(tempFile.LocalPath, extension);
                if (File.Exists(from))
                    File.Move(from, Path.ChangeExtension(newPath, extension));
            }
            File.Delete(Path.ChangeExtension(tempFile.LocalPath, NameExtension));
            tempFile.LocalPath = newPath;
            return Rename(tempFile, newTitle);
        }

        public string Rename(TempFile tempFile, string newTitle)
        {
            File.WriteAllText(Path.ChangeExtension(tempFile.LocalPath, NameExtension), newTitle);
            return newTitle;
        }

        public bool GetIsHidden(TempFile tempFile)
        {
            return File.Exists(Path.ChangeExtension(tempFile.LocalPath, HiddenExtension));
        }

        public void SetIsHidden(TempFile tempFile, bool isHidden)
        {
            var path = Path.ChangeExtension(tempFile.LocalPath, HiddenExtension);
            if (isHidden)
                File.WriteAllBytes(path, Array.Empty<byte>());
            else
                File.Delete(path);
        }

        /// <summary>
        /// Only folders of Pilot objects hold temporary files.
        /// </summary>
        private string GetFolder(IFolderItem parent)
        {
            if (!(parent is StoredProjectItem stored))
                throw new InvalidOperationException();
            return Path.Combine(_rootFolder, stored.StorageItem.Id.ToString());
        }
    }
}
