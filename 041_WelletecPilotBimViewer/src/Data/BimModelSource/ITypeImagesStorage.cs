/*
 * Declares an image cache keyed by integer type id. It is filled from SDK types and read with a
 * try-get pattern.
 */
using Welletec.Pilot.SDK;
using System.Collections.Concurrent;
using System.Windows.Media;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource {
    public interface ITypeImagesStorage {
        bool TryGetImage(int typeId, out ImageSource img);
        void TryAddTypeImage(IType type);
    }
}
