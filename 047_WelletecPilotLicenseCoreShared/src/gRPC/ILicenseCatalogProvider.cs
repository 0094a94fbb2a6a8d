/*
 * Exposes a single ILicenseCatalog instance through a read-only property.
 */
namespace Welletec.Pilot.LicenseCoreShared.gRPC
{
    public interface ILicenseCatalogProvider
    {
        ILicenseCatalog Catalog { get; }
    }
}
