namespace Welletec.Pilot.VirtualFileSystem
{
    /// <summary>
    /// Files that are not allowed to add to repository
    /// </summary>
    public interface IFileTypesStorage
    {
        /// <summary>
        /// True for extensions that may not be added to the repository.
        /// </summary>
        bool IsFileTypeProhibited(string extension);
    }
}
