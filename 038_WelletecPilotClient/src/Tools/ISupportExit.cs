/*
 * Contract that lets a caller ask the implementer to exit through a single parameterless call.
 */
namespace Welletec.Pilot.Client.Tools
{
    public interface ISupportExit
    {
        void RequestExit();
    }
}
