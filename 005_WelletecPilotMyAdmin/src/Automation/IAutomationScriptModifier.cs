namespace Welletec.Pilot.MyAdmin.Automation
{
    /// <summary>
    /// Changes to one automation script, collected and sent to the server by Apply.
    /// </summary>
    public interface IAutomationScriptModifier : IApplier
    {
        IAutomationScriptModifier Rename(string newName);

        IAutomationScriptModifier SetPaused(bool isPaused);
    }
}
