/*
 * Exposes the journal text length limits and helpers under an audit-facing name by forwarding each
 * member to JournalText, so the limits and formatting stay the same as JournalText's.
 */
using System.Collections.Generic;
using Welletec.Pilot.Server.Core.Security;

namespace Welletec.Pilot.Server.Security
{
    internal static class AuditText
    {
        public static int MaxLoginLength => JournalText.MaxLoginLength;
        public static int MaxErrorLength => JournalText.MaxErrorLength;
        public static int MaxAddressLength => JournalText.MaxAddressLength;
        public static int MaxPluginLength => JournalText.MaxPluginLength;
        public static string Preview(string value, int maxLength) => JournalText.Preview(value, maxLength);
        public static string Join(IEnumerable<string> values) => JournalText.Join(values);
    }
}
