/*
 * Reports whether a file is allowed, or which check, size or extension, rejected it.
 */
namespace Welletec.Pilot.DataClasses.Configuration
{
    public enum FileAllowanceResult
    {
        Allowed,
        SizeLimitExceeded,
        FileExtensionNotAllowed
    }
}
