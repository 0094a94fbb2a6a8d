/*
 * Declares one operation that takes no arguments and returns the user folder as a string.
 */
namespace Welletec.Pilot.LocalStorage
{
    public interface IUserFolderProvider
    {
        string GetUserFolder();
    }
}
