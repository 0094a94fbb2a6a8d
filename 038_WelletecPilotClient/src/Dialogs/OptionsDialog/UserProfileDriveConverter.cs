/*
 * Converts a DriveInfoEx into display text and labels the drive that holds the default local cache
 * directory. Any other value turns into null, and any other drive is returned unchanged.
 */
using System;
using System.Globalization;
using System.IO;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog
{
    public class UserProfileDriveConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DriveInfoEx driveInfo))
            {
                return null;
            }

            // Drive names are compared case-insensitively with the root of the cache path. For
            // example, a cache under "C:\..." gives the root "C:\", which matches the drive named
            // "C:\".
            if (!string.Equals(driveInfo.Name, Path.GetPathRoot(SpecialDirectoryProvider.DefaultLocalCacheDirectory),
                StringComparison.InvariantCultureIgnoreCase))
            {
                return value;
            }

            // The interpolation uses DriveInfoEx.ToString, so the result reads like "C: " followed
            // by the label.
            return $"{value} {Resources.CacheDriveUserProfile}";
        }
    }
}
