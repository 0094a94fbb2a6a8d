/*
 * Re-exposes the journal text limits and helpers of the core security layer in this namespace;
 * each member reads or calls the matching JournalText member, so its values and formatting stay
 * the same as JournalText.
 */
namespace Welletec.Pilot.Server.Security
{
    static class AuditText
    {
        public static int MaxLoginLength => Welletec.Pilot.Server.Core.Security.JournalText.MaxLoginLength;
        public static int MaxErrorLength => Welletec.Pilot.Server.Core.Security.JournalText.MaxErrorLength;
        public static int MaxAddressLength => Welletec.Pilot.Server.Core.Security.JournalText.MaxAddressLength;
        public static int MaxPluginLength => Welletec.Pilot.Server.Core.Security.JournalText.MaxPluginLength;

        /// <summary>
        /// Preview and Join return whatever JournalText gives for the same arguments.
        /// </summary>
        public static string Preview(string value, int maxLength)
            => Welletec.Pilot.Server.Core.Security.JournalText.Preview(value, maxLength);

        public static string Join(System.Collections.Generic.IEnumerable<string> values)
            => Welletec.Pilot.Server.Core.Security.JournalText.Join(values);
    }
}
