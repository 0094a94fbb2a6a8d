/*
 * Starts a process for the given name through Process.Start, behind the IProcessStarter interface.
 */
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Interfaces;
using System.Diagnostics;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    class ProcessStarter: IProcessStarter
    {
        public void ProcessStart(string name)
        {
            Process.Start(name);
        }
    }
}
