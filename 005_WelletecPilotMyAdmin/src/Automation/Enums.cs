/*
 * Declares two enums: a choice between JSON and C# script text, and a four-state validation
 * status.
 */
namespace Welletec.Pilot.MyAdmin.Automation
{
    public enum ScriptTab
    {
        Json,
        CSharp
    }

    public enum ValidationState
    {
        Unknown,
        InProgress,
        Success,
        Error
    }
}
