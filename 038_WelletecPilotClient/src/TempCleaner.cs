/*
 * Starts a background task that deletes stale files under the temp path. CleanAsync returns at
 * once, and nothing waits on the task or observes its exceptions.
 */
using System.Threading.Tasks;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client
{
    public static class TempCleaner
    {
        public static void CleanAsync()
        {
            var task = new Task(() =>
            {
                var dir = SpecialDirectoryProvider.GetTempPath();

                IDirectoryProvider dirProvider = new DirectoryProvider();
                IFileCleanerProvider fileProvider = new FileCleanerProvider();
                
                new FileCleaner(dirProvider, fileProvider).Clean(dir);
            });
            task.Start();
        }
    }
}
