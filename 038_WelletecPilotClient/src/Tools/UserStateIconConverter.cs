/*
 * Turns a user state into an icon image and caches one frozen ImageSource per state identifier in
 * a static dictionary shared by all instances. The multi-value Convert expects exactly the state
 * and the metadata version, and any other input returns null. A new metadata version empties the
 * cache, so icons are rebuilt after metadata changes.
 */
namespace Welletec.Pilot.Client.Tools
{
    using System;
    using System.Collections.Generic;
    using DataClasses;
    using global::Welletec.Pilot.Theme.Tools;
    using VisualElements.Tools;

    class UserStateIconConverter : BaseValueConverter
    {
        private static readonly Dictionary<Guid,  System.Windows.Media.ImageSource> UserStateIcons = new Dictionary<Guid, System.Windows.Media.ImageSource>();
        /// <summary>
        /// Starts at -1, so the first call with any other version clears the still-empty cache and
        /// records that version.
        /// </summary>
        private static long MetadataVersion = -1;

        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length != 2)
            {
                return null;
            }

            var state = values[0] as INUserState;
            if (state == null)
            {
                return null;
            }

            if (!(values[1] is long metadataVersion))
            {
                return null;
            }

            return Convert(state, metadataVersion);
        }

        public static System.Windows.Media.ImageSource Convert(INUserState state, long metadataVersion)
        {
            if (MetadataVersion != metadataVersion)
            {
                UserStateIcons.Clear();
                MetadataVersion = metadataVersion;
            }

            // For example, with version 7, two requests for the same state convert its bytes once;
            // a later call with version 8 clears the cache and converts again.
            if (!UserStateIcons.TryGetValue(state.Id, out var icon))
            {
                icon = ConvertAndFreeze(state.Icon);
                UserStateIcons[state.Id] = icon;
            }

            return icon;
        }

        private static System.Windows.Media.ImageSource ConvertAndFreeze(byte[] bytes)
        {
            var icon = ByteImageConverter.Convert(bytes);

            // Freezing makes the WPF image unmodifiable and usable across threads, and a null
            // result is cached too.
            icon?.Freeze();

            return icon;
        }
    }
}
