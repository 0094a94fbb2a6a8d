/*
 * Holds one process-wide flag that Initialize sets and GetCurrentSetting returns; before any
 * Initialize call it reads false.
 */
namespace Welletec.Pilot.Theme.Themes.SharedResources
{
    public static class DisplayStampsSetting
    {
        private static bool _currentSetting;

        public static void Initialize(bool displayStampsByDefault)
        {
            _currentSetting = displayStampsByDefault;
        }

        public static bool GetCurrentSetting()
        {
            return _currentSetting;
        }
    }
}
