namespace Welletec.Pilot.ServerExtensions.SDK
{
    /// <summary>
    /// Marks an importer as one that the server's extension host loads, for exports of T.
    /// </summary>
    public interface IServerImportConstraint<T>
    {
    }
}
