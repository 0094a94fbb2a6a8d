namespace Welletec.Pilot.DataClasses
{
    public static class INTypeExtensions
    {
        /// <summary>
        /// A document of the ECM library: a mountable type that carries files of its own (the
        /// test VirtualDrivePathsHelper.IsInEcmDocument makes on the drive).
        /// </summary>
        public static bool IsEcmDocument(this INType type)
        {
            return type.IsMountable && type.HasFiles;
        }

        /// <summary>
        /// A mountable container without files of its own (a project or folder), mounted as a
        /// folder of the drive's root rather than into the ECM library.
        /// </summary>
        public static bool IsMountableToDiskRoot(this INType type)
        {
            return type.IsMountable && !type.HasFiles;
        }
    }
}
