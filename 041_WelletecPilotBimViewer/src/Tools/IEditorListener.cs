/*
 * Declares a single parameterless callback that is invoked on a change.
 */
namespace Welletec.Pilot.BimViewer.Tools
{
    public interface IEditorListener
    {
        void OnChanged();
    }
}
