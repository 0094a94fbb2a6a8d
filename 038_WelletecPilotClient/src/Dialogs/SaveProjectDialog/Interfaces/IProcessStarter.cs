/*
 * Starts a process identified by a single name string.
 */
namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Interfaces
{
    internal interface IProcessStarter
    {
        void ProcessStart(string name);
    }
}
