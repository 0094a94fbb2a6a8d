/*
 * Converts an AccessLevel flag value to a DisplayAccessLevel for binding, and back again. Known
 * exact combinations map to the shared instances in DisplayAccessLevels. Any other combination
 * gets a new instance whose title lists the localized names of its single flags, walked in the
 * order UiAccessEnumAdapter returns them.
 */
using System;
using System.Text;
using Welletec.Pilot.Core;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.SharingSettings
{
    using LocalizationResources = Welletec.Pilot.Controls.Properties.Resources;

    internal class AccessLevelToDisplayAccessLevelConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The as-cast gives no value for null or for anything that is not an AccessLevel, and
            // such inputs throw ArgumentException.
            var accessLevel = value as AccessLevel?;
            if (!accessLevel.HasValue)
                throw new ArgumentException("value");

            return Convert(accessLevel.Value);
        }

        protected override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ConvertBack(value as DisplayAccessLevel);
        }

        /// <summary>
        /// Matches need exact equality: View with Create and Edit but without Agreement matches
        /// none of these checks and takes the generic path below.
        /// </summary>
        public static DisplayAccessLevel Convert(AccessLevel level)
        {
            if (level == AccessLevel.None)
                return DisplayAccessLevels.None;

            if (level == AccessLevel.Full)
                return DisplayAccessLevels.FullAccess;

            if (level == AccessLevel.View)
                return DisplayAccessLevels.View;

            if (level == AccessLevel.Freeze)
                return DisplayAccessLevels.Freeze;

            if (level == (AccessLevel.View | AccessLevel.Create))
                return DisplayAccessLevels.ViewCreate;

            if (level == (AccessLevel.View | AccessLevel.Create | AccessLevel.Edit | AccessLevel.Agreement))
                return DisplayAccessLevels.ViewEdit;

            // Generic entries have no description or icon and are a new object on each call, so
            // they never equal a member of DisplayAccessLevels.All, since equality there is by
            // reference.
            return new DisplayAccessLevel(level, GetAccessLevelDisplay(level), string.Empty, null);
        }

        public static AccessLevel ConvertBack(DisplayAccessLevel level)
        {
            return level.AccessLevel;
        }

        /// <summary>
        /// HasFlag(None) is true for every level, but None and the combined values get a null name
        /// and are skipped, so only single flags contribute. Every name is followed by "; ", the
        /// last one too; for example, View plus Edit gives the read name and then the edit name.
        /// </summary>
        public static string GetAccessLevelDisplay(AccessLevel level)
        {
            var sb = new StringBuilder();

            foreach (var value in UiAccessEnumAdapter.GetAccessLevelValues())
            {
                var flagName = GetAcessLevelFlagName(value);
                if (level.HasFlag(value) && flagName != null)
                    sb.Append(flagName).Append("; ");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns null for anything that is not exactly one of the five listed flags.
        /// </summary>
        public static string GetAcessLevelFlagName(AccessLevel level)
        {
            switch (level)
            {
                case AccessLevel.Create:
                    return LocalizationResources.AccessLevelCreate;
                case AccessLevel.Edit:
                    return LocalizationResources.AccessLevelEdit;
                case AccessLevel.View:
                    return LocalizationResources.AccessLevelRead;
                case AccessLevel.Agreement:
                    return LocalizationResources.AccessLevelAgreement;
                case AccessLevel.Freeze:
                    return LocalizationResources.AccessLevelFreeze;
                default:
                    return null;
            }
        }
    }
}
