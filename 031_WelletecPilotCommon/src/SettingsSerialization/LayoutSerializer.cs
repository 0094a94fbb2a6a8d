namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Where a program sets the settings serializer its views and settings use
    /// (SettingsSerializer.Current).
    /// </summary>
    public static class LayoutSerializer
    {
        public static void SetApplicationSettingsSerializer(ISettingsSerializer serializer)
        {
            SettingsSerializer.Current = serializer;
        }
    }
}
