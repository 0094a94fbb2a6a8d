/*
 * Holds one shared display entry for each access level, pairing the enum value with a localized
 * title, description and icon. The static constructor builds all of them once, on first use of the
 * class, and All exposes a subset as the selectable list.
 */
namespace Welletec.Pilot.Controls.Access
{
    using System.Collections.Generic;
    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.Controls.Properties;
    using Theme;
    using Welletec.Pilot.Client.SharingSettings;

    internal static class DisplayAccessLevels
    {
        static DisplayAccessLevels()
        {
            // None has an empty description and a null icon, so there is no image to show for it.
            None = new DisplayAccessLevel(AccessLevel.None, Resources.NoneTitle, string.Empty, null);
            View = new DisplayAccessLevel(AccessLevel.View, Resources.ViewTitle, Resources.ViewDescription, Icons.Instance.AccessLevelViewIcon);
            ViewCreate = new DisplayAccessLevel(AccessLevel.ViewCreate, Resources.ViewCreateTitle, Resources.ViewCreateDescription, Icons.Instance.AccessLevelViewCreateIcon);
            FullAccess = new DisplayAccessLevel(AccessLevel.Full, Resources.FullAccessTitle, Resources.FullAccessDescription, Icons.Instance.AccessLevelFullIcon);
            ViewEdit = new DisplayAccessLevel(AccessLevel.ViewEdit, Resources.ViewEditAgreementTitle, Resources.ViewEditAgreementTitle, Icons.Instance.AccessLevelViewEditIcon);
            Freeze = new DisplayAccessLevel(AccessLevel.Freeze, Resources.AccessLevelFreeze, Resources.AccessLevelFreeze, Icons.Instance.FreezeIcon);
        }

        public static DisplayAccessLevel None { get; }

        public static DisplayAccessLevel View { get; }

        public static DisplayAccessLevel ViewCreate { get; }

        public static DisplayAccessLevel ViewEdit { get; }

        public static DisplayAccessLevel FullAccess { get; }

        public static DisplayAccessLevel Freeze { get; }

        /// <summary>
        /// Builds a new array on every read, holding four of the six levels in this order. ViewEdit
        /// and Freeze are left out here but can still be reached through their own properties.
        /// </summary>
        public static IEnumerable<DisplayAccessLevel> All =>
            new[] { None, View, ViewCreate, FullAccess };
    }
}
