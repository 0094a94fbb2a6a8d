/*
 * Holds the user folder path last passed to UpdateUserFolder; GetUserFolder returns null before
 * any update.
 */
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client
{
    public class UserFolderProvider : IUserFolderUpdater, IUserFolderProvider
    {
        private string _userFolder;

        public void UpdateUserFolder(string userFolder)
        {
            _userFolder = userFolder;
        }

        public string GetUserFolder()
        {
            return _userFolder;
        }
    }
}
