/*
 * Names three kinds of list change: Replace, Add, Remove.
 */
namespace Welletec.Pilot.AutomationScripts
{
    public enum ChangeListKind
    {
        Replace,
        Add,
        Remove
    }
}
