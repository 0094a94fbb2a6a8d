/*
 * Caches WPF images by type id, converting each type's SvgIcon on first request and serving later
 * lookups from a concurrent dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Media;
using Welletec.Pilot.BimViewer.Converters;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource
{
    public class TypeImagesStorage : ITypeImagesStorage
    {
        private readonly ConcurrentDictionary<int, ImageSource> _images = new ConcurrentDictionary<int, ImageSource>();

        public bool TryGetImage(int typeId, out ImageSource img)
        {
            return _images.TryGetValue(typeId, out img);
        }

        public void TryAddTypeImage(IType type)
        {
            if (type == null) return;
            // Concurrent callers may both convert; TryAdd keeps the first.
            if (_images.ContainsKey(type.Id)) return;

            var typeImage = ByteImageConverter.Convert(type.SvgIcon);
            // Failed conversions aren't cached, so later calls retry.
            if (typeImage == null) return;

            // Freezing lets the image be shared across threads.
            typeImage.Freeze();
            _images.TryAdd(type.Id, typeImage);
        }
    }
}
