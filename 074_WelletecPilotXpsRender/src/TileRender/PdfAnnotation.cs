
/*
 * Pairs an annotation identifier with its rectangle; both are set once in the constructor.
 */
namespace Welletec.Pilot.XpsRender.TileRender
{
    public class PdfAnnotation
    {
        public PdfAnnotation(string id, FZRectangle rectangle)
        {
            Id = id;
            Rectangle = rectangle;
        }

        public string Id { get; }
        public FZRectangle Rectangle { get; }
    }
}
