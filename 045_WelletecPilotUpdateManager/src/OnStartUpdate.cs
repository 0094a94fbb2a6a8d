/*
 * Finds a downloaded installer at startup and hands it to the updater service. GetUpdatePackage
 * looks in the app's update folder for the tag-plus-platform .msi name. UpdateAndRestart sends
 * that path, with this process id, the Windows user and the app path, over a
 * PilotUpdaterConnection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Welletec.Pilot.Updater.Interface;

namespace Welletec.Pilot.UpdateManager
{
    public class OnStartUpdate
    {
        public string GetUpdatePackage(IUpdatableApp app)
        {
            try
            {
                var fileNames = Directory.GetFiles(app.GetLocalUpdatePath());
                var filename = $"{app.GetTag()}{app.GetPlatform()}.msi".ToLower();
                // Both names are lowered, so the match ignores case. A missing folder or any other
                // error returns null, the same as no match.
                return fileNames.FirstOrDefault(fileName => new FileInfo(fileName).Name.ToLower().Equals(filename));
            }
            catch
            {
                return null;
            }
        }

        public void UpdateAndRestart(string updatePackagePath, IUpdatableApp updatableApp)
        {
            using (var pilotUpdaterConnection = new PilotUpdaterConnection())
            {
                int appPid = Process.GetCurrentProcess().Id;
                var identity = WindowsIdentity.GetCurrent();
                // An unavailable identity is sent as an empty user name.
                string user = identity == null ? string.Empty : identity.Name;
                pilotUpdaterConnection.StartUpdateClient(appPid, user, updatableApp.GetApplicationPath(), updatePackagePath);
            }
        }
    }
}
