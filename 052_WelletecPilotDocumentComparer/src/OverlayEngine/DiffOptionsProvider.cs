namespace Welletec.Pilot.DocumentComparer.OverlayEngine
{
    /// <summary>
    /// The overlay compare's sensitivity, one for the application: the tab's menu sets it and
    /// restarts the comparison, which reads it through the ink threshold.
    /// </summary>
    public static class DiffOptionsProvider
    {
        private static volatile DiffSensitivity _sensitivity = DiffSensitivity.Medium;

        public static DiffSensitivity GetSensitivity()
        {
            return _sensitivity;
        }

        public static void SetSensitivity(DiffSensitivity sensitivity)
        {
            _sensitivity = sensitivity;
        }

        /// <summary>
        /// The ink strength change (0-255) above which two renders' pixels differ: Medium is
        /// InkDifference.INK_THRESHOLD; Soft takes half as much again, Strict half of it.
        /// </summary>
        public static int GetInkThreshold()
        {
            switch (_sensitivity)
            {
                case DiffSensitivity.Soft:
                    return InkDifference.INK_THRESHOLD * 3 / 2;
                case DiffSensitivity.Strict:
                    return InkDifference.INK_THRESHOLD / 2;
                default:
                    return InkDifference.INK_THRESHOLD;
            }
        }
    }
}
