namespace Welletec.Pilot.Client.FullscreenView
{
    /// <summary>
    /// Replaces the current XPS preview with the file at previewPath.
    /// </summary>
    public interface IPreviewSetter
    {
        /// <summary>
        /// Заменяет Xps привью, загружая его в новом потоке 
        /// </summary>
        void SetPreview(string previewPath);
    }
}
