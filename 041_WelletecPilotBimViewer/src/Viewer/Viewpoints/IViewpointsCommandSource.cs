/*
 * Supplies the commands for updating, editing, copying a link to and deleting a viewpoint.
 */
using System.Windows.Input;

namespace Welletec.Pilot.BimViewer.Viewer.Viewpoints
{
    public interface IViewpointsCommandSource
    {
        ICommand UpdateViewpointCommand { get; }
        ICommand EditViewpointCommand { get; }
        ICommand CopyLinkViewpointCommand { get; }
        ICommand DeleteViewpointCommand { get; }
    }
}
