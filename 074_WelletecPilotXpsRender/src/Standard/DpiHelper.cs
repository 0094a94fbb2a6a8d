namespace Standard
{
    /// <summary>
    /// Converts between the renderer's structured-text coordinates (points, 72 to the inch) and
    /// WPF device-independent units (96 to the inch).
    /// </summary>
    public static class DpiHelper
    {
        private const float STextDpi = 72f;
        private const float WpfDpi = 96f;

        public static float STextToDpi(this float value)
        {
            return value * WpfDpi / STextDpi;
        }

        public static float DpiToSText(this float value)
        {
            return value * STextDpi / WpfDpi;
        }
    }
}
