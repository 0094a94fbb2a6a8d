/*
 * Outcome of a server command; InternalError comes after Fail = 1, so its value is 2.
 */
namespace Welletec.Pilot.SDK
{
    public enum ServerCommandResult
    {
        Success = 0,
        Fail = 1,
        InternalError
    }
}
