using Welletec.Pilot.Common;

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

        /// <summary>
        /// The colour each change kind is drawn in (UpdateSceneExtensions reads them on every call):
        /// added green, removed red, modified blue, attributes modified orange, unchanged grey.
        /// </summary>
        public ColorS AddedColor { get; set; } = new ColorS(0xFF, 0x4C, 0xAF, 0x50);

        public ColorS RemovedColor { get; set; } = new ColorS(0xFF, 0xDF, 0x4E, 0x4E);

        public ColorS ModifiedColor { get; set; } = new ColorS(0xFF, 0x21, 0x96, 0xF3);

        public ColorS AttrsModifiedColor { get; set; } = new ColorS(0xFF, 0xFF, 0xA7, 0x26);

        public ColorS UnchangedColor { get; set; } = new ColorS(0xFF, 0xB0, 0xB0, 0xB0);
    }
}
