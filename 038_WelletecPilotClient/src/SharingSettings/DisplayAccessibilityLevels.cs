/*
 * Holds the two shared accessibility levels, Public and Secret, built once from resource strings
 * and theme icons. Callers compare these instances by reference, so they must be the only ones
 * used.
 */
using System.Collections.Generic;
using Welletec.Pilot.Theme;

namespace Welletec.Pilot.Client.SharingSettings
{
    internal static class DisplayAccessibilityLevels
    {
        private static readonly DisplayAccessibilityLevel F_Public;
        private static readonly DisplayAccessibilityLevel F_Secret;

        static DisplayAccessibilityLevels()
        {
            F_Public = new DisplayAccessibilityLevel(VisualElements.Properties.Resources.PublicTitle, Client.Properties.Resources.PublicDescription, Theme.Icons.Instance.PublicIcon);
            F_Secret = new DisplayAccessibilityLevel(VisualElements.Properties.Resources.SecretTitle, Client.Properties.Resources.SecretDescription, Theme.Icons.Instance.SecretIcon);
        }

        public static DisplayAccessibilityLevel Public { get { return F_Public; } }

        public static DisplayAccessibilityLevel Secret { get { return F_Secret; } }

        public static IEnumerable<DisplayAccessibilityLevel> All
        {
            // Returns a new array on each call, with Public first and Secret second.
            get { return new[] { F_Public, F_Secret }; }
        }
    }
}
