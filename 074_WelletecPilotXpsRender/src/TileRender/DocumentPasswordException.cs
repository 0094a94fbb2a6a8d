namespace Welletec.Pilot.XpsRender.TileRender
{
    /// <summary>
    /// Derives from RenderException, so a caller wanting to prompt for a password must catch it
    /// first.
    /// </summary>
    public class DocumentPasswordException : RenderException
    {
        public DocumentPasswordException(string errorMessage)
            : base(errorMessage)
        {
        }
    }
}
