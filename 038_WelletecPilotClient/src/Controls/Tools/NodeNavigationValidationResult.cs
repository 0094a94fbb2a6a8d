/*
 * Outcome of validating navigation to a node: Ok, Deleted or NoAccess.
 */
namespace Welletec.Pilot.Client.Controls.Tools
{
    public enum NodeNavigationValidationResult
    {
        Ok,
        Deleted,
        NoAccess
    }
}
