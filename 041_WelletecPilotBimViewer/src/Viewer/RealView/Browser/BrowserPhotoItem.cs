using System;
using System.Linq;
using System.Windows.Media.Imaging;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.RealView.Browser
{
    /// <summary>
    /// A photo (.jpg) of the photo browser: its thumbnail and the metadata telling where it was
    /// taken, loaded by the browser one photo at a time; the browser is told when they are in.
    /// </summary>
    public class BrowserPhotoItem : PropertyChangedBase, IBrowserItem
    {
        private readonly IRealViewBrowserCommandSource _commandSource;
        private readonly IPhotoLoader _photoLoader;

        public BrowserPhotoItem(IDataObject source, IRealViewBrowserCommandSource commandSource, IPhotoLoader photoLoader)
        {
            Source = source;
            _commandSource = commandSource;
            _photoLoader = photoLoader;
        }

        public string Name => Source.DisplayName;

        public DateTime? Date => Source.Created;

        public IDataObject Source { get; private set; }

        public BitmapImage Thumbnail { get; private set; }

        /// <summary>
        /// Null until loaded, and for a photo whose file tells no position.
        /// </summary>
        public PhotoMetadata PhotoMetadata { get; private set; }

        public void Load()
        {
            _photoLoader.LoadThumbnailAndMetadata(Source, (thumbnail, metadata) =>
            {
                Thumbnail = thumbnail;
                PhotoMetadata = metadata;
                NotifyOfPropertyChange(nameof(Thumbnail));
                NotifyOfPropertyChange(nameof(PhotoMetadata));
                _commandSource.OnPhotoItemUpdated(this);
            });
        }

        public PhotoPosition GetPhotoPosition(GeoData origin)
        {
            return PhotoPosition.Create(PhotoMetadata, origin);
        }

        /// <summary>
        /// A new name is a change; a new file is loaded again.
        /// </summary>
        public bool Update(IDataObject dataObject)
        {
            var changed = Source.DisplayName != dataObject.DisplayName;
            var fileChanged = Source.ActualFileSnapshot?.Files.FirstOrDefault()?.Id != dataObject.ActualFileSnapshot?.Files.FirstOrDefault()?.Id;
            Source = dataObject;
            if (changed)
                NotifyOfPropertyChange(nameof(Name));
            if (fileChanged)
                Load();
            return changed;
        }
    }
}
