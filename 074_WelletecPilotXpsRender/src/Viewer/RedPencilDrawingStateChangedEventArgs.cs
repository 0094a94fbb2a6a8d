/*
 * Packages a snapshot of red pencil drawing settings as event data: an enabled flag, three
 * separate mode flags, the geometry kind, line ending, color and an optional type id, all filled
 * in by one constructor.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public class RedPencilDrawingStateChangedEventArgs : EventArgs
    {
        public bool            IsPanelEnabled              { get; private set; }
        public bool            RedPencilIsFigureModeSelected { get; private set; }
        public bool            RedPencilIsLineModeSelected { get; private set; }
        public bool            RedPencilIsPencilModeSelected { get; private set; }
        public GeometryKind    DrawingMode                 { get; private set; }
        public LineEndingType  LineEndingType              { get; private set; }
        /// <summary>
        /// Unlike the properties above, the color and TypeId have public setters, so any code
        /// holding these arguments can change them after construction.
        /// </summary>
        public Color           RedPencilColor              { get; set; }
        public int?            TypeId                      { get; set; }

        /// <summary>
        /// Parameter order differs from property order: drawingMode comes first and isPanelEnabled
        /// fifth, so positional callers must match carefully. No value is checked or defaulted.
        /// </summary>
        public RedPencilDrawingStateChangedEventArgs(GeometryKind drawingMode, bool isFigureModeSelected, bool isLineModeSelected, bool isPencilModeSelected, bool isPanelEnabled, LineEndingType lineEndingType, Color redPencilColor, int? typeId)
        {
            IsPanelEnabled              = isPanelEnabled;
            RedPencilIsFigureModeSelected = isFigureModeSelected;
            RedPencilIsLineModeSelected = isLineModeSelected;
            RedPencilIsPencilModeSelected = isPencilModeSelected;
            DrawingMode                 = drawingMode;
            LineEndingType              = lineEndingType;
            RedPencilColor              = redPencilColor;
            TypeId                      = typeId;
        }
    }
}
