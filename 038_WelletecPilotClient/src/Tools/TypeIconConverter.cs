/*
 * Supplies type icons to multi-bindings, caching each decoded image by type Id in a static
 * dictionary that all instances share. The cache is emptied whenever a different metadata version
 * arrives, so icons are decoded again after metadata changes.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;
using DataClasses = Welletec.Pilot.DataClasses;
using Welletec.Pilot.Client.Images;

namespace Welletec.Pilot.Client.Tools
{
    class TypeIconConverter : BaseValueConverter
    {
        public static readonly ImageSource SmartFolderIcon = ByteImageConverter.Convert(ClientIcons.SmartFolderIcon);

        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects exactly two values, the type and the metadata version; anything else yields
            // null. The version has to be a boxed long, since a boxed int fails the long? test.
            if (values.Length != 2)
            {
                return null;
            }

            var type = values[0] as DataClasses.INType;
            if (type == null)
            {
                return null;
            }

            var metadataVersion = values[1] as long?;
            if (!metadataVersion.HasValue)
            {
                return null;
            }

            return Convert(type, metadataVersion.Value);
        }

        private static readonly Dictionary<int, ImageSource> TypeIcons = new Dictionary<int, ImageSource>();
        private static long MetadataVersion = -1;

        public static ImageSource Convert(DataClasses.INType type, long metadataVersion)
        {
            // MetadataVersion starts at -1, so the first call always resets: icons cached under
            // version 5, for example, are dropped on a call with 6, and 6 becomes the stored
            // version.
            if (MetadataVersion != metadataVersion)
            {
                TypeIcons.Clear();
                MetadataVersion = metadataVersion;
            }

            // Type Id 1 always gets the fixed smart folder icon and is never cached.
            if (type.Id == 1)
                return SmartFolderIcon;

            ImageSource imageSource;
            if (TypeIcons.TryGetValue(type.Id, out imageSource))
            {
                return imageSource;
            }
            
            imageSource = ByteImageConverter.Convert(type.Icon);
            TypeIcons[type.Id] = imageSource;
            return imageSource;
        }
    }
}
