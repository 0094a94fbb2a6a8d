using System;
using Welletec.Pilot.BimViewer.ViewModel;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks
{
    /// <summary>
    /// The remarks part of the coordination model's info side bar. The model tab shows its remarks
    /// in the render view through its remarks controller and holds no remarks list, so this part
    /// has nothing to load or to release.
    /// </summary>
    public class RemarksViewModel : PropertyChangedBase, IDisposable
    {
        public void Initialize()
        {
        }

        public void Dispose()
        {
        }
    }
}
