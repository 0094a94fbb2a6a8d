using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Notifications
{
    /// <summary>
    /// Compares two files as DFile.Equals does, but leaves the signature requests out, so signing a
    /// file does not count as changing it.
    /// </summary>
    public static class FileEqualityExtensions
    {
        public static bool EqualsWithoutSignatures(this INFile file, INFile other)
        {
            if (ReferenceEquals(file, other)) return true;
            if (file == null || other == null) return false;

            return string.Equals(file.Name, other.Name) &&
                   file.Id == other.Id &&
                   file.Size == other.Size &&
                   file.Md5.Equals(other.Md5) &&
                   file.Modified.Equals(other.Modified) &&
                   file.Created.Equals(other.Created) &&
                   file.Accessed.Equals(other.Accessed) &&
                   file.InjectedFiles.SequenceEqual(other.InjectedFiles) &&
                   file.CreatorId == other.CreatorId &&
                   file.IsDeleted == other.IsDeleted &&
                   file.StateId == other.StateId;
        }
    }
}
