namespace Welletec.Pilot.SDK.XpsViewer
{
    /// <summary>
    /// An adorner that shows one markup of an annotation; the viewer finds an annotation's adorners
    /// and picks the one of a markup by its id.
    /// </summary>
    public interface IMarkupAnnotationAdorner
    {
        int MarkupId { get; }
    }
}
