using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Annotations
{
    /// <summary>
    /// The annotation commands' shared values. Only the default stroke colour is called: the red
    /// that new red-pencil strokes and markups take until a colour is chosen (DocumentViewerEx and
    /// the markup readers fall back to the same red).
    /// </summary>
    public class AnnotationCommands
    {
        public static readonly Color DefaultStrokeColor = Colors.Red;
    }
}
