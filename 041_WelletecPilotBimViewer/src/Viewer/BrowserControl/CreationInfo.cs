/*
 * Groups a parent object with a root template for creating a new object; both are settable and are
 * not checked for null.
 */
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Viewer.BimStyles;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Viewer.BrowserControl
{
    public class CreationInfo
    {
        public IDataObject Parent { get; set; }
        public IDataObject RootTemplate { get; set; }
    }
}
