namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// What a screenshot of the scene shows besides the model.
    /// </summary>
    public class ScreenshotOptions
    {
        public bool isPanoramaPointsVisible { get; set; }

        public bool IsRemarksVisible { get; set; }

        public bool IsMeasureVisible { get; set; }

        public bool IsViewCubeVisible { get; set; }
    }
}
