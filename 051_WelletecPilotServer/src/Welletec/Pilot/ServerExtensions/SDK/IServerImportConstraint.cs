namespace Welletec.Pilot.ServerExtensions.SDK
{
    /// <summary>
    /// Marks an importer of extension parts of type T as one the server loads; client-side
    /// importers do not carry it.
    /// </summary>
    public interface IServerImportConstraint<T>
    {
    }
}
