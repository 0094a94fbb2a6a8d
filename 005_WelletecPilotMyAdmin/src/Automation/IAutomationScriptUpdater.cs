/*
 * Contract for renaming a script and setting its paused flag by name; each call reports its
 * outcome as a bool.
 */
namespace Welletec.Pilot.MyAdmin.Automation
{
    public interface IAutomationScriptUpdater
    {
        bool UpdateName(string oldName, string newName);

        bool SetPaused(string name, bool isPaused);
    }
}
