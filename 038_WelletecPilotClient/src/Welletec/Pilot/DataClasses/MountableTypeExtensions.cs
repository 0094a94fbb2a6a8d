namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Where objects of a type are mounted on the virtual drive: a mountable type without files
    /// (a project) at the drive root, a mountable type with files (an ECM document, its files
    /// edited on the drive) in the ECM library.
    /// </summary>
    public static class MountableTypeExtensions
    {
        public static bool IsMountableToDiskRoot(this INType type)
        {
            return type.IsMountable && !type.HasFiles;
        }

        public static bool IsEcmDocument(this INType type)
        {
            return type.IsMountable && type.HasFiles;
        }
    }
}
