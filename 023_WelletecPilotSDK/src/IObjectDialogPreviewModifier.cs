/*
 * Sets a preview file path and returns the same interface type, so calls chain.
 */
namespace Welletec.Pilot.SDK
{
    public interface IObjectDialogPreviewModifier
    {
        IObjectDialogPreviewModifier SetFilePath(string path);
    }
}
