/*
 * Forwards both toolbar calls to one stored IToolbarBehaviour, so InitToolbar must run before
 * RaiseToolbarButtonsCanExecute.
 */
using Welletec.Pilot.Theme;
using Welletec.Pilot.XpsRender.Annotations.Chat;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public class Toolbar : IToolbar
    {
        private IToolbarBehaviour _toolbarBehaviour;

        public void InitToolbar(IToolbarBehaviour toolbarBehaviour)
        {
            // Kept in the field so that later refresh calls reach this same behaviour instance.
            _toolbarBehaviour = toolbarBehaviour;
            _toolbarBehaviour.InitToolbar();
        }

        public void RaiseToolbarButtonsCanExecute()
        {
            _toolbarBehaviour.RaiseToolbarButtonsCanExecute();
        }
    }
}
