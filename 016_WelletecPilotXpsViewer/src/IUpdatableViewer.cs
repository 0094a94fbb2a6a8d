/*
 * Declares one parameterless BeginShutdown call that an implementing viewer must provide.
 */
namespace Welletec.Pilot.XpsViewer
{
    public interface IUpdatableViewer
    {
        void BeginShutdown();
    }
}
