/*
 * Describes the hosting application to the renderer: its render type, a navigation toggle command
 * with its hint text, and a dispatcher accessor.
 */
using System.Windows.Input;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public interface IRenderHostApp
    {
        XpsRenderType AppType { get; }
        ICommand ToggleNavigationCommand { get; }
        string ToggleHintText { get; }
        IContextThreadDispatcher GetDispatcher();
    }
}
