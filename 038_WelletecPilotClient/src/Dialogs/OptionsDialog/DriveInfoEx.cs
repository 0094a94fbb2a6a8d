/*
 * Wraps a drive's name, type and format in a value object whose identity is the drive name.
 * Equality and hashing use Name only, and ToString gives the name without backslashes for display.
 */
using System;
using System.IO;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog
{
    public class DriveInfoEx
    {
        /// <summary>
        /// Copies the three values once; later changes to the drive are not reflected.
        /// </summary>
        public DriveInfoEx(DriveInfo driveInfo) : this(driveInfo.Name, driveInfo.DriveType, driveInfo.DriveFormat)
        {
        }

        public DriveInfoEx(string name, DriveType driveType, string driveFormat)
        {
            Name = name;
            DriveType = driveType;
            DriveFormat = driveFormat;
        }

        public string Name { get; private set; }
        public DriveType DriveType { get; private set; }
        public string DriveFormat { get; private set; }

        public override bool Equals(object obj)
        {
            var result = obj as DriveInfoEx;
            // Two instances with the same name are equal even if type or format differ; the
            // comparison is ordinal and case-sensitive.
            return result != null && result.Name == Name;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public override string ToString()
        {
            if (Name == null)
                return string.Empty;
                
            // For example, "C:\" is shown as "C:".
            return Name.Replace("\\", string.Empty);
        }
    }
}
