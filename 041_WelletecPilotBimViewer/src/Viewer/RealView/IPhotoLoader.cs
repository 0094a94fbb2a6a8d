/*
 * Loads a photo's thumbnail and metadata from a data object. Both results arrive together through
 * a callback instead of a return value.
 */
using Welletec.Pilot.SDK;
using System;
using System.Windows.Media.Imaging;

namespace Welletec.Pilot.BimViewer.Viewer.RealView
{
    public interface IPhotoLoader
    {
        void LoadThumbnailAndMetadata(IDataObject dataObject, Action<BitmapImage, PhotoMetadata> onLoadedCallback);
    }
}
