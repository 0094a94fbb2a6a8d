namespace Welletec.Pilot.ServerExtensions.SDK
{
    /// <summary>
    /// Context of a metadata change event; it carries only the common event data.
    /// </summary>
    public interface IMetadataContext : IBaseEventContext
    {
    }
}
