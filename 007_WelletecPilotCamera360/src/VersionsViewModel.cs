/*
 * Lists a remark's file snapshots and shows the picture from the selected one. LoadVersion fills
 * the list with the current snapshot first, then the older ones from newest to oldest. Selecting a
 * snapshot opens its first graphic file through the file provider. That file is decoded into a
 * frozen BitmapImage, with IsLoading set during the work, and VersionSelected is raised once the
 * image is ready.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Tools;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using IDataObject = Welletec.Pilot.SDK.IDataObject;

namespace Welletec.Pilot.Camera360
{
    class VersionsViewModel : PropertyChangedBase
    {
        private readonly IFileProvider _fileStorage;
        private bool _isLoading;
        private IFilesSnapshot _selectedVersion;

        public event EventHandler VersionSelected;

        public ObservableCollection<IFilesSnapshot> Versions { get; } = new ObservableCollection<IFilesSnapshot>();

        public VersionsViewModel(IFileProvider fileStorage)
        {
            _fileStorage = fileStorage;
        }

        public BitmapImage Image { get; set; }

        public IFilesSnapshot SelectedVersion
        {
            get { return _selectedVersion; }
            // Setting the selection loads the image synchronously on the calling thread before the
            // change is announced.
            set
            {
                _selectedVersion = value;
                SelectVersion(_selectedVersion);
                NotifyOfPropertyChange("SelectedVersion");
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange("IsLoading");
            }
        }

        public void LoadVersion(IDataObject remark)
        {
            Versions.Clear();
            // A null remark leaves the list empty rather than throwing.
            if (remark == null)
            { return; }

            Versions.Insert(0, remark.ActualFileSnapshot);
            foreach (var snapshot in remark.PreviousFileSnapshots.OrderByDescending(snapshot => snapshot.Created))
            {
                Versions.Add(snapshot);
            }
        }

        private void SelectVersion(IFilesSnapshot snapshot)
        {
            // A null snapshot, or one with no graphic file, clears the image through the
            // null-stream path.
            var file = snapshot?.Files.FirstOrDefault(f => f.Name.IsGraphicFile());
            if (file == null)
            {
                SelectVersion((Stream)null);
                return;
            }

            var stream = _fileStorage.OpenRead(file);
            SelectVersion(stream);
        }

        private void SelectVersion(Stream stream)
        {
            Image = null;
            NotifyOfPropertyChange("Image");

            // In the null-stream case, IsLoading is switched back off and VersionSelected is not
            // raised.
            IsLoading = true;
            if (stream == null)
            {
                IsLoading = false;
                NotifyOfPropertyChange("Image");
                return;
            }

            try
            {
                Image = new BitmapImage();
                Image.BeginInit();
                Image.StreamSource = stream;
                Image.EndInit();
                // Freezing makes the image read-only so other threads can use it; a decode failure
                // leaves Image null, and the event is still raised.
                Image.Freeze();
            }
            catch
            {
                Image = null;
            }

            var dummy = Image;
            IsLoading = false;
            NotifyOfPropertyChange("Image");
            VersionSelected?.Invoke(this, EventArgs.Empty);
        }


    }
}
