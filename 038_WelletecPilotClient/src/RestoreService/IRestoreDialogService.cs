/*
 * Contract for telling the user that a named object was restored from a given path.
 */
namespace Welletec.Pilot.Client.RestoreService
{
    public interface IRestoreDialogService
    {
        void NotifyOfRestoredObject(string objectName, string restorePath);
    }
}
