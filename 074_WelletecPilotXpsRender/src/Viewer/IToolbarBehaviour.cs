/*
 * Declares toolbar setup and a request to refresh the CanExecute state of the toolbar buttons.
 */
namespace Welletec.Pilot.XpsRender.Viewer
{
    public interface IToolbarBehaviour
    {
        void InitToolbar();
        void RaiseToolbarButtonsCanExecute();
    }
}
