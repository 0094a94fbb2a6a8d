namespace Welletec.Pilot.Core
{
    public static class AcceleratorEscapeExtensions
    {
        /// <summary>
        /// The text shown as a menu header or tooltip as it is: each underscore doubled, so WPF
        /// takes none of them for an access key marker, e.g. "Report_1" gives "Report__1"; null
        /// stays null.
        /// </summary>
        public static string EscapeAcceleratorInTitle(this string title)
        {
            return title?.Replace("_", "__");
        }
    }
}
