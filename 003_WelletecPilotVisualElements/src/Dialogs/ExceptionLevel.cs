/*
 * Severity levels for a reported problem, from exception down to warning.
 */
namespace Welletec.Pilot.VisualElements.Dialogs
{
    public enum ExceptionLevel
    {
        Exception,
        Error,
        Warning
    }
}
