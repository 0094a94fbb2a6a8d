/*
 * Pairs a file's original path with the path of its backup; both are set once by the constructor
 * and cannot change later.
 */
namespace Welletec.Pilot.Client.AutoImport
{
    internal class BackupFileInfo
    {
        public string OriginalFilePath { get; private set; }
        public string BackupFilePath { get; private set; }

        public BackupFileInfo(string originalFilePath, string backupFilePath)
        {
            OriginalFilePath = originalFilePath;
            BackupFilePath = backupFilePath;
        }
    }
}
