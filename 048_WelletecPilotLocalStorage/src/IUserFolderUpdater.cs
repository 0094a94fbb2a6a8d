/*
 * Declares one operation that takes a user folder string and returns nothing.
 */
namespace Welletec.Pilot.LocalStorage
{
    public interface IUserFolderUpdater
    {
        void UpdateUserFolder(string userFolder);
    }
}
