/*
 * Declares a toolbar contract: setup with a behaviour object, then a call that refreshes buttons'
 * can-execute state.
 */
namespace Welletec.Pilot.XpsRender.Viewer
{
    public interface IToolbar
    {
        void InitToolbar(IToolbarBehaviour toolbarBehaviour);
        void RaiseToolbarButtonsCanExecute();
    }
}
