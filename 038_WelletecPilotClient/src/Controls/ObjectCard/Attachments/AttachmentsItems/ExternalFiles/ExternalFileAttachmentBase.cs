/*
 * Base for attachments backed by an external file stored on an object's current file snapshot. The
 * snapshot is split into one thumbnail file, whose name ends with PilotThumbnail, and the main
 * file, which is the first other file. Both are fetched through the injected load-operation
 * factory by LoadFile. LoadData caches the main file's stream for reuse, while LoadThumbnail
 * decodes the thumbnail into a frozen image on the UI dispatcher. Width, Height and TotalDuration
 * come from integer attributes on the object and default to zero.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments.AttachmentsItems.ExternalFiles
{
    internal abstract class ExternalFileAttachmentBase : AttachmentBase
    {
        /// <summary>
        /// Main-file stream cached by LoadData after the first successful load; later calls hand
        /// back this same stream object.
        /// </summary>
        private Stream _data;
        private readonly IFileLoadOperationFactory _fileLoadOperationFactory;
        private INFile _file;
        private bool _isLoading;
        protected ExternalFileAttachmentBase(IObject item, IAttachmentsManager attachmentsManager, IProjectionsRepository repository, IDialogService dialogService, IFileLoadOperationFactory loader) : base(item, attachmentsManager, repository, dialogService)
        {
            _fileLoadOperationFactory = loader;
        }

        public string FileName
        {
            get { return File.Name; }
        }

        public double Width
        {
            get { return GetAttributeIntValueWithDefaultValue("width", 0); }
        }

        public double Height
        {
            get { return GetAttributeIntValueWithDefaultValue("height", 0); }
        }

        public TimeSpan TotalDuration
        {
            get { return TimeSpan.FromMilliseconds(GetAttributeIntValueWithDefaultValue("duration", 0)); }
        }

        private INFile ThumbnailFile
        {
            get
            {
                return StorageItem.ActualFileSnapshot.Files.FirstOrDefault(f => f.Name.EndsWith("PilotThumbnail"));
            }
        }

        public INFile File
        {
            // Lazily caches the first non-thumbnail file. A null result is not cached, so the
            // lookup repeats on each read until a file exists.
            get { return _file ?? (_file = StorageItem.ActualFileSnapshot.Files.FirstOrDefault(f => !f.Name.EndsWith("PilotThumbnail"))); }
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

        protected ImageSource GetImageSourceFromStream(Stream data)
        {
            var imageSource = new System.Windows.Media.Imaging.BitmapImage();
            imageSource.BeginInit();
            imageSource.StreamSource = data;
            imageSource.EndInit();
            // Freezing makes the image immutable, so WPF allows it to be used from threads other
            // than the one that created it.
            imageSource.Freeze();
            return imageSource;
        }

        public void LoadData(Action<Stream> callback)
        {
            if (_data == null)
            {
                if (File == null)
                {
                    callback(null);
                    return;
                }

                // The callback runs from the load operation's completion with no dispatch to the
                // UI thread, so callers that touch UI objects must marshal the work themselves.
                LoadFile(File, args =>
                {
                    _data = args.GetStream();
                    callback(_data);
                });
            }
            else
            {
                callback(_data);
            }
        }

        protected void LoadThumbnail(Action<ImageSource> callback)
        {
            if (ThumbnailFile == null)
            {
                callback(null);
                return;
            }

            LoadFile(ThumbnailFile, args =>
            {
                var data = args.GetStream();

                // Decoding is posted to the UI dispatcher so the BitmapImage is created and handed
                // to the callback on the UI thread.
                _dialogService.UiThreadDispatcher.BeginInvoke(() =>
                {
                    var imageSource = GetImageSourceFromStream(data);
                    callback(imageSource);
                });
                
            });
        }

        private void LoadFile(INFile file, Action<FileLoadOperationCompletedEventArgs> callback, int retryCount = 1)
        {
            var plainCache = _fileLoadOperationFactory.Create(file);
            plainCache.Completed += (sender, args) =>
            {
                if (args.Error != null)
                {
                    // retryCount defaults to 1, so a failed load is retried once with 0. If that
                    // second attempt also fails, the callback is not invoked.
                    if (retryCount > 0)
                    {
                        LoadFile(file, callback, --retryCount);
                    }
                    return;
                }
                callback(args);
            };
            plainCache.Start();
        }

        protected override string GetTitle()
        {
            return File.Name;
        }

        protected override ImageSource GetIcon()
        {
            return _icon;
        }

        protected override string GetTypeDescription()
        {
            return StorageItem.Type.Title;
        }

        public override void ShowProperties()
        {
        }

        private int GetAttributeIntValueWithDefaultValue(string attributeKey, int defaultValue)
        {
            if (StorageItem.Attributes.TryGetValue(attributeKey, out DValue value))
            {
                // Convert.ToInt32 turns the stored value into an int. For example, a duration
                // attribute of 90000 gives a TotalDuration of 1:30.
                return Convert.ToInt32(value.Value);
            }

            return defaultValue;
        }
    }
}
