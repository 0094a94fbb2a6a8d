/*
 * Gives the render host the fullscreen render type and the dispatcher passed in at construction.
 * ToggleNavigationCommand and ToggleHintText are never assigned, so they stay null.
 */
using System.Windows.Input;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.Client.FullscreenView
{
    internal class FullscreenRenderApp : IRenderHostApp
    {
        private readonly IContextThreadDispatcher _dispatcher;
        public FullscreenRenderApp(IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public XpsRender.XpsRenderType AppType => XpsRender.XpsRenderType.FullscreenPilotView;
        public ICommand ToggleNavigationCommand { get; }
        public string ToggleHintText { get; }
        public IContextThreadDispatcher GetDispatcher()
        {
            return _dispatcher;
        }
    }
}
