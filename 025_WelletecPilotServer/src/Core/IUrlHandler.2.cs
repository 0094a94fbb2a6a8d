namespace Welletec.Pilot.Server.Core
{
    public interface IUrlHandler
    {
        string Name { get; }
        string Uri { get; }
    }
}
