namespace Welletec.Pilot.ServerExtensions.SDK
{
    /// <summary>
    /// Contract under which an extension exports its metrics API; the server imports every
    /// export of it.
    /// </summary>
    public interface IMetricsApi
    {
    }
}
