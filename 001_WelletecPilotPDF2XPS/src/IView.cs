namespace Welletec.Pilot.PDF2XPS
{
    /// <summary>
    /// A dialog the view model can close with a result.
    /// </summary>
    public interface IView
    {
        void CloseView(bool result);
    }
}
