/*
 * Write-only target that receives an element's error flag and its first error message.
 */
namespace Welletec.Pilot.VisualElements.Tools
{
    public interface ISingleValidationErrorHandler
    {
        bool HasValidationError { set; }
        string Error { set; }
    }
}
