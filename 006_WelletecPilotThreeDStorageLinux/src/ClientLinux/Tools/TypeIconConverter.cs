/*
 * Maps an object type to its icon for bindings. Icons are cached by type id, and the whole cache
 * is dropped whenever a different metadata version is seen.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Media.Imaging;

namespace Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Tools;

internal class TypeIconConverter
{
    private static readonly Dictionary<int, Image> TypeIcons = new();

    private static long MetadataVersion = -1;

    /// <summary>
    /// Expects exactly two values, the type and then a long metadata version; any other input
    /// yields null.
    /// </summary>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values.Length != 2)
            return null;

        if (values[0] is not INType type)
            return null;

        if (values[1] is not long metadataVersion)
            return null;

        return Convert(type, metadataVersion);
    }
        
    public static Image Convert(INType type, long metadataVersion)
    {
        // The static version starts at -1, so the first call always records the version it
        // receives.
        if(MetadataVersion != metadataVersion)
        {
            TypeIcons.Clear();
            MetadataVersion = metadataVersion;
        }

        // The result is cached per type id under the current version, so later calls for the same
        // type return it without converting the bytes again.
        if (!TypeIcons.TryGetValue(type.Id, out var icon))
        {
            icon = ConvertAndFreeze(type.Icon);
            TypeIcons[type.Id] = icon;
        }
        return icon;
    }

    private static Image ConvertAndFreeze(byte[] bytes)
    {
        return null;
    }
}
