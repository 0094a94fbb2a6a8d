/*
 * Declares a handler exposing a name and a URI as read-only strings.
 */
namespace Welletec.Pilot.Server.Core
{
    public interface IUrlHandler
    {
        string Name { get; }
        string Uri { get; }
    }
}
