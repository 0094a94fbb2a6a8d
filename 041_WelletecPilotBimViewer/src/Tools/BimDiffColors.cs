namespace Welletec.Pilot.BimViewer.Tools
{
    /// <summary>
    /// How a comparison of two model versions is drawn: whether the elements of each change kind
    /// are highlighted in their kind's colour (all of them unless switched off).
    /// </summary>
    public class BimDiffColors
    {
        public static BimDiffColors Instance { get; } = new BimDiffColors();

        public bool HighlightAdded { get; set; } = true;

        public bool HighlightRemoved { get; set; } = true;

        public bool HighlightModified { get; set; } = true;

        public bool HighlightAttrsModified { get; set; } = true;

        public bool HighlightUnchanged { get; set; } = true;
    }
}
