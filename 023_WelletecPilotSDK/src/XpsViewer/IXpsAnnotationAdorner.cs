namespace Welletec.Pilot.SDK.XpsViewer
{
    /// <summary>
    /// Marks the adorners the XPS viewer draws over annotated pages.
    /// </summary>
    public interface IXpsAnnotationAdorner
    {
    }
}
