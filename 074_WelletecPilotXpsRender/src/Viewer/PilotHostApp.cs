/*
 * Simple IRenderHostApp implementation that returns the render type and context-thread dispatcher
 * supplied to its constructor, through AppType and GetDispatcher.
 */
using Welletec.Pilot.Common;
using System.Windows.Input;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public class PilotHostApp : IRenderHostApp
    {
        private readonly XpsRenderType _type;

        private readonly IContextThreadDispatcher _dispatcher;

        public PilotHostApp(XpsRenderType type, IContextThreadDispatcher dispatcher)
        {
            _type = type;
            _dispatcher = dispatcher;
        }

        public XpsRenderType AppType => _type;

        public IContextThreadDispatcher GetDispatcher()
        {
            return _dispatcher;
        }

        public ICommand ToggleNavigationCommand { get; private set; }

        public string ToggleHintText { get; private set; }
    }
}
