/*
 * Holds the viewer's rendering switches and sizes as plain settable properties marked
 * Serializable; the class has no checks, so any value an int or float accepts can be stored.
 */
using System;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// How the viewer renders the scene; part of the display settings the viewer saves.
    /// </summary>
    [Serializable]
    public class RenderOptions
    {
        /// <summary>
        /// A new instance starts with every flag false, every number 0, and DisplayMode and
        /// ViewMode at their zero values.
        /// </summary>
        public bool EyeDomeLighting { get; set; }

        public bool AmbientOcclusion { get; set; }

        public bool Light { get; set; }

        public bool MultisampleAntiAliasing { get; set; }

        public DisplayMode DisplayMode { get; set; }

        public ViewMode ViewMode { get; set; }

        public bool Axes { get; set; }

        public bool CameraAnimation { get; set; }

        public bool HiddenSmallObjects { get; set; }

        public bool HiddenSmallObjectsWithMouseNavigation { get; set; }

        public bool HiddenEdgesWithMouseNavigation { get; set; }

        public bool ShowViewCube { get; set; }

        public bool ViewCubeOrthogonal { get; set; }

        public int SmallObjectSize { get; set; }

        public float LabelLineLenght { get; set; }

        public int CloudPointsBudgetM { get; set; }

        public int CloudPointsSize { get; set; }

        public bool Telemetry { get; set; }
    }
}
